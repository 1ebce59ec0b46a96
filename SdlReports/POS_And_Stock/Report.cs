using System.Collections.Generic;

namespace SdlReports.POS_And_Stock
{
    /// <summary>A report as text: its title, its description lines and its rows of cells.</summary>
    public class Report
    {
        public string Title { get; set; }
        public List<string> Description { get; set; }
        public List<List<string>> Rows { get; set; }
    }

    namespace ReportConverter
    {
        public static class Converter
        {
            /// <summary>The sheet's used rows, each cell as the sheet shows it, under the title and description.</summary>
            public static Report ConvertFromExcel(SdlUtils.ClosedXML pExcelView, string pTitle, List<string> pDescription)
            {
                return new Report { Title = pTitle, Description = new List<string>(pDescription), Rows = pExcelView.getRowsAsText() };
            }
        }
    }
}
