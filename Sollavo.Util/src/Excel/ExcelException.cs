using System;

namespace Sollavo.Util.Excel
{
    /// <summary>
    /// Raised for a missing template, worksheet or named range.
    /// </summary>
    public class ExcelException : Exception
    {
        public ExcelException(string message) : base(message)
        {
        }
    }
}
