using System.Data;

namespace SdlBase.SemperWCF.Structs
{
    /// <summary>One named SQL parameter. A value type, so one variable can be filled and added again.</summary>
    public struct DBParam
    {
        public string Name;
        public DbType DBType;
        public object Value;
    }
}
