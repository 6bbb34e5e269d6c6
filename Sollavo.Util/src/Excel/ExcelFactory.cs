/*
 * Hands out one shared ExcelFactory, created on first request, and builds ExcelGenerator workbooks
 * from a template or empty, returned as IExcelInterface.
 */
namespace Sollavo.Util.Excel
{
    using Sollavo.Util.Excel.SpreadsheetGear;


    public class ExcelFactory
    {
        #region ExcelFactory Private Members  

        static ExcelFactory m_instance;
        
        
        /// <summary>
        /// GetInstance - returns shared instance of ExcelFactory class to aid in serialisation
        /// </summary>
        /// <returns>ExcelFactory instance</returns>
        public static ExcelFactory GetInstance()
        {
            // Double-checked: the second test inside the lock stops two threads that both saw null
            // from creating two instances.
            if (m_instance == null)
            {
                lock(m_locker)
                    if (m_instance == null)
                        m_instance = new ExcelFactory();
            }

            return m_instance;
        }
        #endregion
        public IExcelInterface CreateSpreadsheetFromTemplate(string templateFile)
        {
            // A missing template throws ExcelException from the generator's constructor.
            return new ExcelGenerator(templateFile);
        }

        public IExcelInterface CreateNewSpreadsheet()
        {
            return new ExcelGenerator();
        }

        static object m_locker = new object();
           

    }
}
