using System.Windows.Forms;

namespace SdlBase
{
    /// <summary>The form the program's windows derive from.</summary>
    public class FormTemplate : Form
    {
    }
}
