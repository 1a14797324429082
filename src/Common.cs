/*
 * Shared helpers that the forms and data code call into: a common form base, a null-safe
 * conversion, configuration reads from an INI file and from appSettings, an information message
 * box, and the logged-in user held as process-wide static state. GlobalObject.UserID is set at
 * start-up and read later when a print is recorded, so it must be set before any dialog saves.
 */
using System;
using System.Configuration;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace Torvoza.Controls
{
    /// <summary>
    /// 程序中窗体的基类
    /// </summary>
    public class Form : System.Windows.Forms.Form
    {
    }
}

namespace Torvoza.Common
{
    public static class ConvertService
    {
        public static string ConvertToString(object obj)
        {
            // ToString on null would throw, and a database NULL arrives in a DataRow as
            // DBNull.Value; both give an empty string.
            if (obj == null || obj == DBNull.Value)
            {
                return string.Empty;
            }
            return obj.ToString();
        }
    }
}

namespace Torvoza.Core
{
    public static class GlobalObject
    {
        /// <summary>
        /// 当前登录用户
        /// </summary>
        public static string UserID { get; set; }
    }
}

namespace Torvoza.Eip
{
    public static class Tool
    {
        /// <summary>
        /// 读取程序目录下 file.ini 的值，文件、节或键不存在时返回""
        /// </summary>
        public static string ReadIni(string file, string section, string key)
        {
            // The file is looked up beside the program, not in the working directory, and is named
            // without its extension: ReadIni("Setting", ...) reads Setting.ini.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file + ".ini");
            if (!File.Exists(path))
            {
                return string.Empty;
            }
            string current = null;
            // Lines are scanned top to bottom, and the first matching key in the matching section
            // wins, so a later duplicate is never reached. Section and key compare without regard
            // to case.
            foreach (string line in File.ReadAllLines(path))
            {
                string text = line.Trim();
                if (text.StartsWith("[") && text.EndsWith("]"))
                {
                    // A header line only switches the current section. Key lines take effect only
                    // while that section equals the one asked for.
                    current = text.Substring(1, text.Length - 2).Trim();
                }
                else if (string.Equals(current, section, StringComparison.OrdinalIgnoreCase) && text.Contains("="))
                {
                    // The line is split at the first '=', so a line a=b=c gives key a and value
                    // "b=c".
                    int index = text.IndexOf('=');
                    if (string.Equals(text.Substring(0, index).Trim(), key, StringComparison.OrdinalIgnoreCase))
                    {
                        return text.Substring(index + 1).Trim();
                    }
                }
            }
            return string.Empty;
        }
    }
}

namespace Torvoza.KingShop.Common
{
    public static class Common
    {
        /// <summary>
        /// 读取App.config的appSettings
        /// </summary>
        public static string ReadAppSetting(string key)
        {
            // The indexer gives null, not "", when the key is absent from appSettings.
            return ConfigurationManager.AppSettings[key];
        }
    }

    public static class BusinessCommon
    {
        public static void ShowMessage(string message, string caption)
        {
            XtraMessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }
    }
}
