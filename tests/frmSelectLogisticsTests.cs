/*
 * xUnit tests that run the courier dialog and the scan dialog end to end, against a freshly built
 * kingshop_test database, the waybill HTTP service and the print classes that write into the spool
 * folder. The constructor rebuilds the database, points Generic at it, sets the user and clears
 * the spool folder, so each test starts with no receipts and no print output. Show runs a dialog
 * modally and feeds it steps from a timer, collecting message box texts. The tests then check the
 * dialog result, the receipt fields read back with Field, and the spool files.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CaiNiaoPrintEx;
using DevExpress.XtraEditors;
using MySqlConnector;
using Newtonsoft.Json.Linq;
using Torvoza.Core;
using Torvoza.Fgs.Agent;
using Torvoza.Kingshop.UnknownPuReceipt;
using Xunit;

namespace Torvoza.Kingshop.Tests
{
    /// <summary>
    /// Drives the real dialogs (under Xvfb) against kingshop_test, made anew from db/schema.sql for
    /// each test, with the waybill stand-in running: bash run.sh test.
    /// </summary>
    public class frmSelectLogisticsTests
    {
        /// <summary>
        /// These are the texts of the message boxes the timer closed, in order, across all Show
        /// calls of one test. xUnit creates a new instance for each test, so the list starts empty.
        /// </summary>
        private readonly List<string> messages = new List<string>();

        public frmSelectLogisticsTests()
        {
            // The database name is cleared so that a server-level connection can drop and recreate
            // kingshop_test. schema.sql is found four folders up from the test output folder.
            MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder(Generic.ConnectionString) { Database = "" };
            using (MySqlConnection conn = new MySqlConnection(csb.ConnectionString))
            {
                conn.Open();
                new MySqlCommand("DROP DATABASE IF EXISTS kingshop_test; CREATE DATABASE kingshop_test CHARACTER SET utf8mb4; USE kingshop_test;"
                    + File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../db/schema.sql")), conn).ExecuteNonQuery();
            }
            csb.Database = "kingshop_test";
            // Reassigning the static field redirects every later Generic call in this process.
            Generic.ConnectionString = csb.ConnectionString;
            GlobalObject.UserID = "tester";
            // Files from earlier tests are deleted, so the Single and Empty checks on spool files
            // see only this test's output.
            if (Directory.Exists(Spool.Folder))
            {
                Directory.Delete(Spool.Folder, true);
            }
        }

        /// <summary>
        /// Inserts a receipt with a fixed sender, the receiver 浙江省 杭州市 西湖区 古墩路99号 and the amount
        /// 128.5, plus two goods rows. A null logisticsID or expressNo leaves that column NULL.
        /// </summary>
        private static void AddReceipt(string id, object logisticsID, string expressNo, string payType = "在线支付")
        {
            Generic.Execute(@"INSERT INTO KS2_UnknownPuReceipt (UnknownPuReceiptID, LogisticsID, ExpressNo, SendName, SendMobile, SendPhone,
                SendAddress, ReceiverName, ReceiverMobile, Province, City, District, ReceiverAddress, PayType, OrderAmount)
                VALUES (@id, @lgc, @no, '杭州门店', '13800000001', '0571-88880000', '浙江省杭州市西湖区文三路1号', '张三', '13900000002',
                '浙江省', '杭州市', '西湖区', '古墩路99号', @pay, 128.5)", "@id", id, "@lgc", logisticsID, "@no", expressNo, "@pay", payType);
            Generic.Execute("INSERT INTO KS2_UnknownPuReceiptGoods (UnknownPuReceiptID, GoodsName, Quantity) VALUES (@id, '无标签T恤', 2), (@id, '无吊牌帽子', 1)", "@id", id);
        }

        private static void SetPrinter(int logisticsID, string printerName)
        {
            // The row is keyed by this machine's name, matching the MachineName column that
            // GetPrinterNameByOther filters on.
            Generic.Execute("INSERT INTO KS2_ExpressPrinter (MachineName, LogisticsID, PrinterName) VALUES (@m, @lgc, @p)",
                "@m", Environment.MachineName, "@lgc", logisticsID, "@p", printerName);
        }

        private static object Field(string id, string column)
        {
            // Returns the raw column value, with DBNull.Value for NULL. Assertions therefore
            // compare against DBNull.Value or the boxed value with its exact type, such as int 1.
            return Generic.Query("t", "SELECT " + column + " FROM KS2_UnknownPuReceipt WHERE UnknownPuReceiptID = @id", "@id", id).Rows[0][0];
        }

        private static string[] Spooled(string pattern)
        {
            // A spool folder that does not exist counts as holding no files.
            return Directory.Exists(Spool.Folder) ? Directory.GetFiles(Spool.Folder, pattern) : new string[0];
        }

        private static LookUpEdit Lue(Form form)
        {
            return (LookUpEdit)form.Controls["lueLogistics"];
        }

        private static void Click(Form form, string button)
        {
            ((Button)form.Controls[button]).PerformClick();
        }

        /// <summary>
        /// Changes an appSetting of the running program (in mono's client configuration system).
        /// </summary>
        private static void SetAppSetting(string key, string value)
        {
            // Reads ConfigurationManager's private configSystem field and its non-public
            // Configuration property by reflection, which ties this to that implementation. Later
            // ReadAppSetting calls then see the changed value.
            object system = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Configuration config = (Configuration)system.GetType().GetProperty("Configuration", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(system);
            ((AppSettingsSection)config.GetSection("appSettings")).Settings[key].Value = value;
        }

        /// <summary>
        /// Shows the dialog for the receipt as the receipt list does; a timer closes each message box
        /// (keeping its text), runs the steps one a tick, then closes what is still open.
        /// </summary>
        private DialogResult Show(string receiptID, params Action<frmSelectLogistics>[] steps)
        {
            frmSelectLogistics form = new frmSelectLogistics { UnknownPuReceiptID = receiptID };
            int step = 0;
            // Each 300 ms tick does one thing, in this order: close an open message box, otherwise
            // run the next step, otherwise close every open form.
            Timer timer = new Timer { Interval = 300 };
            timer.Tick += delegate
            {
                Form[] open = Application.OpenForms.Cast<Form>().ToArray();
                // The message box is matched by its type name, and its text is read from the
                // private msgbox_text field before it is closed.
                Form box = open.FirstOrDefault(f => f.GetType().Name == "MessageBoxForm");
                if (box != null)
                {
                    messages.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(box));
                    box.Close();
                }
                else if (step < steps.Length)
                {
                    Action<frmSelectLogistics> act = steps[step++];
                    // BeginInvoke queues the step on the UI thread to run after the tick returns.
                    // A step that opens a modal dialog, such as btnScanPrint, therefore does not
                    // block the timer, whose ticks keep arriving through that dialog's message
                    // loop.
                    form.BeginInvoke(new Action(() => act(form)));
                }
                else
                {
                    // Forms are closed in reverse order, so a later-opened frmSelectLgcNo closes
                    // before the dialog that opened it. Closing the main dialog ends ShowDialog.
                    foreach (Form f in open.Reverse())
                    {
                        f.Close();
                    }
                }
            };
            timer.Start();
            // ShowDialog blocks here while its message loop runs the timer. The result is OK only
            // if the dialog set it; a dialog closed by the timer gives Cancel.
            DialogResult result = form.ShowDialog();
            timer.Dispose();
            return result;
        }

        [Fact]
        public void Load_PreselectsTheCourier_AndLocksItOnceTheReceiptHasANumber()
        {
            AddReceipt("UR1", 3, "YTO0001");
            AddReceipt("UR2", 2, null);
            object value = null;
            bool enabled = true;
            // UR1 already has a number, so its courier, int 3, should be shown and locked. UR2 has
            // none and stays editable.
            Show("UR1", f => { value = Lue(f).EditValue; enabled = Lue(f).Enabled; });
            Assert.Equal(3, value);
            Assert.False(enabled);
            Show("UR2", f => { value = Lue(f).EditValue; enabled = Lue(f).Enabled; });
            Assert.Equal(2, value);
            Assert.True(enabled);
        }

        [Fact]
        public void Print_RefusesNoCourier_AndTheRefusedCourier_SavingNothing()
        {
            AddReceipt("UR3", null, null);
            // The first run leaves the courier unset. The second picks courier 4, which should be
            // refused with the 京东物流 message. Neither run saves, so LogisticsID stays NULL.
            Assert.NotEqual(DialogResult.OK, Show("UR3", f => Click(f, "btnEPrint")));
            Assert.NotEqual(DialogResult.OK, Show("UR3", f => { Lue(f).EditValue = 4; Click(f, "btnEPrint"); }));
            Assert.Equal(new[] { "请选择快递公司", "无法使用京东物流，请选择其他快递公司" }, messages);
            Assert.Equal(DBNull.Value, Field("UR3", "LogisticsID"));
        }

        [Fact]
        public void Print_SF_GetsTheNumberFromSF_AndRendersTheTemplate()
        {
            SetPrinter(1, "顺丰打印机");
            AddReceipt("UR4", 1, null);
            // Courier 1 goes through SF. The number comes from the service with the SF prefix, and
            // the label spooled for the configured printer must contain it.
            Assert.Equal(DialogResult.OK, Show("UR4", f => Click(f, "btnEPrint")));
            string no = (string)Field("UR4", "ExpressNo");
            Assert.StartsWith("SF", no);
            Assert.Equal(1, Field("UR4", "PrintCount"));
            Assert.Contains("快递单号：" + no, File.ReadAllText(Spooled("report_print_顺丰打印机_*").Single()));
        }

        [Fact]
        public void Print_SF_Refused_ShowsTheMessage_AndKeepsTheNewCourier()
        {
            AddReceipt("UR5", 2, null);
            string checkWork = Torvoza.KingShop.Common.Common.ReadAppSetting("CheckWork");
            // A blank CheckWork makes the SF service refuse with an error naming CheckWork. The
            // finally block restores the setting for later tests. The switch to courier 1 is
            // expected to be saved already, while no number is stored and nothing is spooled.
            SetAppSetting("CheckWork", "");
            try
            {
                Assert.NotEqual(DialogResult.OK, Show("UR5", f => { Lue(f).EditValue = 1; Click(f, "btnEPrint"); }));
            }
            finally
            {
                SetAppSetting("CheckWork", checkWork);
            }
            Assert.Contains("CheckWork", messages.Single());
            Assert.Equal(1, Field("UR5", "LogisticsID"));
            Assert.Equal(DBNull.Value, Field("UR5", "ExpressNo"));
            Assert.Empty(Spooled("*"));
        }

        [Fact]
        public void Print_Cainiao_PrintsThroughTheCloudPrinter_AndRecordsThePrint()
        {
            SetPrinter(3, "圆通打印机");
            // 货到付款 should add a COD service entry carrying the amount 128.5 formatted as ¥128.50.
            AddReceipt("UR6", 3, null, "货到付款");
            Assert.Equal(DialogResult.OK, Show("UR6", f => Click(f, "btnEPrint")));
            string no = (string)Field("UR6", "ExpressNo");
            Assert.StartsWith("YTO", no);
            Assert.Equal("tester", Field("UR6", "PrintUserID"));
            Assert.Equal(1, Field("UR6", "PrintCount"));
            // The Cainiao job is checked through the JSON the printer wrote. ConsigneeAddress
            // joins province, city, district and street, and ShortAddress is the service's city, a
            // space and the district.
            JObject job = JObject.Parse(File.ReadAllText(Spooled("cainiao_print_*").Single()));
            JToken content = job["Contents"].Single();
            Assert.Equal(no, (string)content["WaybillCode"]);
            Assert.Equal("浙江省杭州市西湖区古墩路99号", (string)content["ConsigneeAddress"]);
            Assert.Equal("杭州市 西湖区", (string)content["ShortAddress"]);
            Assert.Equal("COD", (string)content["PrintSeviceContentList"][0]["Key"]);
            Assert.Equal("¥128.50", (string)content["PrintSeviceContentList"][0]["Value"]);
            // The three seller-defined values are the numbered goods lines joined by newlines, the
            // fixed 三无商品退货 label and today's date.
            Assert.Equal(new[] { "1.无标签T恤x2" + Environment.NewLine + "2.无吊牌帽子x1", "三无商品退货", DateTime.Now.ToString("yyyy-MM-dd") },
                content["SellerDefinitonContents"].Select(c => (string)c["Value"]));
            Assert.Equal("圆通打印机", (string)content["InitParameter"]["PrinterName"]);
            Assert.Equal("YTO", (string)content["InitParameter"]["CP_CODE"]);
        }

        [Fact]
        public void Preview_Cainiao_RecordsNothing_AndStaysOpen()
        {
            AddReceipt("UR7", 3, null);
            // A preview should spool one preview job while leaving the dialog open, recording no
            // print and spooling no print job.
            Assert.NotEqual(DialogResult.OK, Show("UR7", f => Click(f, "btnEPreview")));
            Assert.Single(Spooled("cainiao_preview_*"));
            Assert.Empty(Spooled("cainiao_print_*"));
            Assert.Equal(0, Field("UR7", "PrintCount"));
        }

        [Fact]
        public void Print_KeepsANumberTheReceiptHas_AndRefusesAnEmptySellerID()
        {
            AddReceipt("UR8", 2, "ZTO0001");
            // UR8 already holds ZTO0001, so no new number is requested and that number is printed.
            Assert.Equal(DialogResult.OK, Show("UR8", f => Click(f, "btnEPrint")));
            Assert.Equal("ZTO0001", Field("UR8", "ExpressNo"));
            Assert.Contains("ZTO0001", File.ReadAllText(Spooled("cainiao_print_*").Single()));

            // With an empty RealUserId for courier 2, UR9 should be refused with a message naming
            // 淘宝店铺ID before printing. Its count stays 0, and only UR8's job remains in the spool.
            Generic.Execute("UPDATE KS2_LogisticsCaiNiao SET RealUserId = '' WHERE LogisticsID = 2");
            AddReceipt("UR9", 2, "ZTO0002");
            Assert.NotEqual(DialogResult.OK, Show("UR9", f => Click(f, "btnEPrint")));
            Assert.Contains("淘宝店铺ID", messages.Single());
            Assert.Equal(0, Field("UR9", "PrintCount"));
            Assert.Single(Spooled("cainiao_print_*"));
        }

        [Fact]
        public void ScanPrint_StoresTheScannedNumber_AndRefusesAnEmptyOne()
        {
            AddReceipt("UR10", 3, null);
            // The first step picks courier 2 and opens the scan dialog. On a later tick the second
            // step fills its box and invokes the protected OnKeyDown with Enter, which raises the
            // KeyDown handler as a scanner's Enter would.
            Assert.Equal(DialogResult.OK, Show("UR10", f => { Lue(f).EditValue = 2; Click(f, "btnScanPrint"); },
                f =>
                {
                    Control txtLgcNo = Application.OpenForms.OfType<frmSelectLgcNo>().Single().Controls["txtLgcNo"];
                    txtLgcNo.Text = "ZT9000001";
                    typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(txtLgcNo, new object[] { new KeyEventArgs(Keys.Enter) });
                }));
            Assert.Equal(2, Field("UR10", "LogisticsID"));
            Assert.Equal("ZT9000001", Field("UR10", "ExpressNo"));
            Assert.Equal(1, Field("UR10", "PrintCount"));

            AddReceipt("UR11", 3, null);
            bool stayed = false;
            // Clicking OK with an empty box should show 请扫描快递单号 and leave frmSelectLgcNo open. The
            // third step checks that before the timer closes everything.
            Assert.NotEqual(DialogResult.OK, Show("UR11", f => Click(f, "btnScanPrint"),
                f => Click(Application.OpenForms.OfType<frmSelectLgcNo>().Single(), "btnOK"),
                f => stayed = Application.OpenForms.OfType<frmSelectLgcNo>().Any()));
            Assert.True(stayed);
            Assert.Equal(new[] { "请扫描快递单号" }, messages);
            Assert.Equal(DBNull.Value, Field("UR11", "ExpressNo"));
        }
    }
}
