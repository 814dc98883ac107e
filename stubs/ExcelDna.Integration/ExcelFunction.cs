// Stand-in for Excel-DNA's ExcelDna.Integration: the attributes that describe a worksheet function
// and its arguments to Excel, and the value Excel passes for an argument left out.
using System;

namespace ExcelDna.Integration
{
    [AttributeUsage(AttributeTargets.Method)]
    public class ExcelFunctionAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string Category { get; set; }
        public bool IsThreadSafe { get; set; }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class ExcelArgumentAttribute : Attribute
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool AllowReference { get; set; }
    }

    /// <summary>What Excel passes for an optional argument the formula leaves out.</summary>
    public sealed class ExcelMissing
    {
        public static readonly ExcelMissing Value = new ExcelMissing();

        private ExcelMissing()
        {
        }
    }
}
