/*
 * Exports one day of the day archive view to an Excel workbook. The shared adapter reads the rows
 * for that date, ordered by serial number, and the rows are written with a header row into a sheet
 * named after the date. The workbook is saved in the configured folder as the date plus .xlsx. Any
 * failure is written as a message and returns false.
 */
using OfficeOpenXml;
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace ZennedorApp
{
    partial class Program
    {
        /// <summary>
        /// Формирование файла Excel суточного архива за день
        /// </summary>
        /// <param name="date"></param>
        static bool WriteExcelReport(DateTime date)
        {
            DataTable table = new DataTable();

            SqlCommand sql = new SqlCommand("SELECT * FROM dbo.Arc_Day_View WHERE day_arc = @day ORDER BY sn", db.GetConnection());
            sql.Parameters.Add("@day", SqlDbType.DateTime);
            // Only the date part is bound, so the equality matches rows whose day_arc is exactly
            // midnight of that day.
            sql.Parameters["@day"].Value = date.Date;

            adapter.SelectCommand = sql;

            try
            {
                adapter.Fill(table);

                using (ExcelPackage package = new ExcelPackage())
                {
                    package.Workbook.Worksheets.Add(date.ToString("yyyy-MM-dd")).Cells["A1"].LoadFromDataTable(table, true);
                    package.SaveAs(new FileInfo(Properties.Settings.Default.PathExcelApp + date.ToString("yyyy-MM-dd") + ".xlsx"));
                }
                return true;
            }
            catch (Exception ex)
            {
                WriteMessage("Ошибка записи файла Excel: " + ex.Message);
                return false;
            }
        }
    }
}
