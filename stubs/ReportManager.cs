// Stand-in for ReportManager.SizeManager (report printing, a renderer): fills a template's
// {column} placeholders from the data's first table and writes the label to the spool folder.
using System.Data;
using System.IO;
using System.Text;
using CaiNiaoPrintEx;

namespace ReportManager
{
    public static class SizeManager
    {
        public static void Print(string reportPath, DataSet data, bool isShowDialog, string printerName)
        {
            foreach (char c in Path.GetInvalidFileNameChars())
            {
                printerName = printerName.Replace(c, '_');
            }
            Spool.Write("report_print_" + printerName, ".txt", Render(reportPath, data));
        }

        public static void Preview(string reportPath, DataSet data)
        {
            Spool.Write("report_preview", ".txt", Render(reportPath, data));
        }

        private static string Render(string reportPath, DataSet data)
        {
            string template = File.ReadAllText(reportPath);
            StringBuilder sb = new StringBuilder();
            DataTable dt = data.Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                string label = template;
                foreach (DataColumn dc in dt.Columns)
                {
                    label = label.Replace("{" + dc.ColumnName + "}", dr[dc].ToString());
                }
                sb.AppendLine(label);
            }
            return sb.ToString();
        }
    }
}
