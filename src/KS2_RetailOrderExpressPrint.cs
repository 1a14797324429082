/*
 * Looks up the printer that this machine uses for one courier's waybills, from KS2_ExpressPrinter
 * rows keyed by machine name and courier.
 */
using System.Data;
using Torvoza.Fgs.Agent;

namespace Torvoza.Kingshop.Agent
{
    /// <summary>
    /// 快递单打印设置
    /// </summary>
    public static class KS2_RetailOrderExpressPrint
    {
        /// <summary>
        /// 本机和快递公司设置的打印机，没有设置时返回""
        /// </summary>
        public static string GetPrinterNameByOther(string machineName, string logisticsID)
        {
            DataTable dt = Generic.Query("KS2_ExpressPrinter", "SELECT PrinterName FROM KS2_ExpressPrinter WHERE MachineName = @machine AND LogisticsID = @lgc",
                "@machine", machineName, "@lgc", logisticsID);
            // When several rows match, the first one returned is used. No match gives "".
            return dt.Rows.Count == 0 ? string.Empty : dt.Rows[0]["PrinterName"].ToString();
        }
    }
}
