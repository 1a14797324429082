/*
 * A WinForms dialog for choosing the courier for one unknown-goods return receipt and then
 * printing its electronic waybill. On load it binds the courier list, preselects the receipt's
 * saved courier, and locks the choice once a waybill number exists. The print and preview buttons
 * save the courier, request waybill numbers from the server, reload the receipt's print data and
 * print it. Printing goes either through the CaiNiaoPrintEx Printer or through a per-courier
 * report file. After a real print the printed waybill numbers are written back. The scan button
 * saves the courier and hands over to frmSelectLgcNo.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CaiNiaoPrintEx;
using DevExpress.XtraEditors;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torvoza.Common;
using Torvoza.Core;
using Torvoza.Eip;
using Torvoza.Fgs.Agent;
using Torvoza.KingShop.Common;
using Torvoza.Kingshop.Agent;
using ReportManager;

namespace Torvoza.Kingshop.UnknownPuReceipt
{
    /// <summary>
    /// Callers set UnknownPuReceiptID before showing the dialog. DialogResult is set to OK only
    /// after a successful print or a confirmed scan dialog.
    /// </summary>
    public class frmSelectLogistics : Torvoza.Controls.Form
    {
        /// <summary>
        /// When this is null or empty, Load returns before binding the lookup. EditValue then stays
        /// null, so every button stops at CheckBefore or at the empty-id check.
        /// </summary>
        public string UnknownPuReceiptID { get; set; }
        /// <summary>
        /// 打印所需的参数
        /// </summary>
        private DataSet _DsMain;
        /// <summary>
        /// Fallback id of the courier that CheckBefore refuses. Load replaces it with the id found
        /// in KS2_LogisticsAdd, when there is one.
        /// </summary>
        private string jdLogisticsID = "2087";
        public frmSelectLogistics()
        {
            InitializeComponent();
        }
        #region 界面case

        private void frmSelectLogistics_Load(object sender, EventArgs e)
        {
            // Looks up the refused courier by platform code. When no row matches, the field keeps
            // its initial value.
            DataTable dtjd = Generic.GetTableData("KS2_LogisticsAdd", "LogisticsID", " AND PlatformID='2' AND PlatformCode='2087'").Tables[0];
            if (dtjd.Rows.Count > 0)
            {
                jdLogisticsID = ConvertService.ConvertToString(dtjd.Rows[0]["LogisticsID"]);
            }
            // Runs after the refused-id lookup, so CheckBefore compares against the right id even
            // when the dialog is opened without a receipt.
            if (string.IsNullOrEmpty(this.UnknownPuReceiptID))
            {
                return;
            }
            // The result set's first table holds one row per receipt. Load needs its courier and
            // waybill columns.
            this._DsMain = KS2_UnknownPuReceipt.GetExpreePrintData(this.UnknownPuReceiptID, GlobalObject.UserID).Result;

            // The lookup shows courier names but stores LogisticsID. EditValue is therefore the id
            // string that is sent to the server and used in report and printer lookups.
            DataTable dtLogisticsSource = Generic.SelectTableDataByID("KS2_Logistics", "LogisticsName,LogisticsID", "", "");
            this.lueLogistics.Properties.DataSource = dtLogisticsSource;
            this.lueLogistics.Properties.DisplayMember = "LogisticsName";
            this.lueLogistics.Properties.ValueMember = "LogisticsID";

            #region 相关配置
            this.lueLogistics.Properties.NullText = "";
            this.lueLogistics.Properties.ShowHeader = false;
            // Keeps the drop-down at least as wide as the editor, less 16 pixels. The height is
            // left free.
            this.lueLogistics.Properties.PopupFormMinSize = new Size(this.lueLogistics.Size.Width - 16, 0);
            #endregion

            // Takes the first row of table 0, so the print data must contain at least one row for
            // this receipt.
            DataRow dr = this._DsMain.Tables[0].Rows[0];

            //快递公司默认单据中选择的
            this.lueLogistics.EditValue = dr["物流公司编号"];
            // A receipt that already has a waybill number keeps its courier. Disabling the lookup
            // stops a different courier from being saved against that number.
            string expressNo = dr["快递单"].ToString();
            if (!string.IsNullOrEmpty(expressNo))
            {
                this.lueLogistics.Enabled = false;
            }
        }
        #endregion

        #region 按钮事件
        /// <summary>
        /// Closes the dialog only when PrintExPress reports success. A failed check or a server
        /// error leaves it open for another try.
        /// </summary>
        private void btnEPrint_Click(object sender, EventArgs e)
        {
            if (PrintExPress(false))
            {
                this.DialogResult = DialogResult.OK;
            }
        }

        /// <summary>
        /// Preview never closes the dialog. It still runs the full PrintExPress path up to the
        /// print step, including saving the courier and requesting waybill numbers.
        /// </summary>
        private void btnEPreview_Click(object sender, EventArgs e)
        {
            PrintExPress(true);
        }

        /// <summary>
        /// Saves the chosen courier before opening the scan dialog, so frmSelectLgcNo works against
        /// the updated receipt.
        /// </summary>
        private void btnScanPrint_Click(object sender, EventArgs e)
        {
            if (!CheckBefore())
            {
                return;
            }
            KS2_UnknownPuReceipt.UpdateReturnLogistics(UnknownPuReceiptID, this.lueLogistics.EditValue.ToString());
            frmSelectLgcNo frm = new frmSelectLgcNo();
            frm.UnknownPuReceiptID = UnknownPuReceiptID;
            if (frm.ShowDialog() == DialogResult.OK)
            {
                this.DialogResult = DialogResult.OK;
            }
            
        } 
        #endregion
        #region 电子面单打印
        /// <summary>
        /// Returns true when the waybill was printed or previewed. It returns false after any check
        /// or server message, and that message has already been shown to the user.
        /// </summary>
        private bool PrintExPress( bool isPreview)
        {
            if (string.IsNullOrEmpty(this.UnknownPuReceiptID))
            {
                return false;
            }
            if (!CheckBefore())
            {
                return false;
            }
            try
            {
                // CheckBefore has already rejected a null or DBNull EditValue, so ToString is
                // reached only with a selection.
                string lgcId =this.lueLogistics.EditValue.ToString();
                string lgcName = this.lueLogistics.Text;
                // The courier is stored before FillExpressEBill, so the server assigns the waybill
                // number for the chosen courier.
                KS2_UnknownPuReceipt.UpdateReturnLogistics(UnknownPuReceiptID, lgcId);

                int eBilType = 0;
                // eBilType comes back as 2 for the configured API courier and 1 otherwise. It
                // decides below whether the CaiNiaoPrintEx path may be used.
                if (!FillExpressEBill(UnknownPuReceiptID, lgcId, lgcName, out eBilType))
                {
                    return false;
                }


                // Reloaded after the waybill fill, because _DsMain from Load does not carry the
                // newly assigned numbers.
                DataSet ds_result = KS2_UnknownPuReceipt.GetExpreePrintData(this.UnknownPuReceiptID, GlobalObject.UserID).Result;
                // The write-back rows are built here from the reloaded data, but they are sent
                // only after a non-preview print below.
                DataSet updatePrintDs = GetPrintExpressInfo(ds_result);
                // Every row must have a waybill number. One empty row aborts the whole print,
                // before any page is sent.
                foreach (DataRow dr in ds_result.Tables[0].Rows)
                {
                    if (string.IsNullOrEmpty(dr["快递单"].ToString()))
                    {
                        XtraMessageBox.Show(string.Format("没有快递单号[三无商品收退货单={0}]！", dr["三无商品收退货单号"]),
                            "提示", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                        return false;
                    }
                }
                // The printer is chosen per machine name and courier id, so each workstation can
                // map couriers to its own printers.
                string printerName = KS2_RetailOrderExpressPrint.GetPrinterNameByOther(Environment.MachineName, lgcId);

                // The CaiNiaoPrintEx path needs both eBilType 1 and the INI switch set to exactly
                // "1". Any other case falls back to the report file.
                if (eBilType == 1 && Tool.ReadIni("CaiNiaoPrintEx", "CaiNiaoPrintEx", "CaiNiaoPrintOpend") == "1")
                {
                    if(!CaiNiaoPrint(ds_result, printerName, isPreview))
                        return false;
                }
                else
                {
                    // The report file is named after the courier id. For example, id "15" loads
                    // StartupPath\PrintSchema\ReportSchema\U_E_15.repx.
                    string reportPath = Application.StartupPath + "\\PrintSchema\\ReportSchema\\U_E_" + lgcId + ".repx";   //单个商品面单
                    if (!isPreview)
                        SizeManager.Print(reportPath, ds_result, false,printerName);
                    else
                        SizeManager.Preview(reportPath, ds_result);
                }

                // Only a real print records the printed waybill numbers. A message returned by the
                // server is shown, but the print still counts as successful.
                if (!isPreview)
                {
                    string rs = KS2_UnknownPuReceipt.ModifyPrintInfo(updatePrintDs, GlobalObject.UserID).Result;
                    if (!String.IsNullOrEmpty(rs))
                    {
                        BusinessCommon.ShowMessage(rs, "");
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Refuses a null or database-null selection and the refused courier id.
        /// </summary>
        private bool CheckBefore()
        {
            // Both null and DBNull count as no selection, because a DataTable-bound lookup can
            // report either one.
            if (this.lueLogistics.EditValue == null || this.lueLogistics.EditValue == DBNull.Value)
            {
                BusinessCommon.ShowMessage("请选择快递公司", "");
                lueLogistics.Focus();
                return false;
            }
            // The comparison is on the id string, so it depends on Load having resolved
            // jdLogisticsID first.
            if (this.lueLogistics.EditValue.ToString() == jdLogisticsID)
            {
                BusinessCommon.ShowMessage("无法使用京东物流，请选择其他快递公司", "");
                lueLogistics.Focus();
                return false;
            }
            return true;
        }

        /// <summary>
        /// 菜鸟打印
        /// </summary>
        /// <returns></returns>
        private bool CaiNiaoPrint(DataSet ds,string printerName, bool isPreview)
        {
            // The goods table KS2_PrintGoods is read only by a SettingJson entry that names it.
            DataTable dtKS_Print = ds.Tables["KS2_Print"];
            //以子订单为单位构建出一条一条的数据行,key为父订单行，value为一条子订单的相关记录行
            IDictionary<DataRow, DataRow> printDataRows = new Dictionary<DataRow, DataRow>();
            //运单Api配置的参数，不包含系统内置的参数
            DataTable dt_Params;

            #region 获取运单Api配置的参数
            // The server is sent a DataSet with one table named UnknownPuReceiptID. It holds the
            // distinct receipt numbers under a column renamed to UnknownPuReceiptID.
            DataView dvToTableParam = new DataView(dtKS_Print);
            DataSet dsParam = new DataSet();
            #region 添加一个新表
            DataTable dtOrderIdParam = dvToTableParam.ToTable("UnknownPuReceiptID", true, new string[] { "三无商品收退货单号" });
            dtOrderIdParam.Columns["三无商品收退货单号"].ColumnName = "UnknownPuReceiptID";
            dsParam.Tables.Add(dtOrderIdParam); 
            #endregion

            // Table 0 of the reply holds the waybill API parameters, one or more rows per receipt.
            // The whole DataSet is also passed on for SettingJson lookups.
            DataSet dsGetCaiNiaoPrintParameter = KS2_UnknownPuReceipt.GetCaiNiaoPrintParameter(dsParam).Result;
            dt_Params = dsGetCaiNiaoPrintParameter.Tables[0];
            #endregion

            if (dt_Params.Rows.Count == 0)
            {
                XtraMessageBox.Show("没有需要打印的数据!", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }
            DataView dvToTable = new DataView(dt_Params);
            // One Printer identity is used for the whole batch. All parameter rows must therefore
            // share a single AppKey, RealUserId and CpCode combination, and a second distinct
            // combination aborts the print.
            DataTable distinctUserDt = dvToTable.ToTable(true, new string[] { "AppKey", "RealUserId", "CpCode" });
            if (distinctUserDt.Rows.Count > 1)
            {
                XtraMessageBox.Show("AppKey、Seller_ID、CpCode的组合不唯一!", "提示", MessageBoxButtons.OK,
                    MessageBoxIcon.Asterisk);
                return false;
            }

            //构造出一行一行的打印参数集合
            foreach (DataRow rowKS_Print in dtKS_Print.Rows)                  //构造出一行一行的打印参数集合
            {
                //获取子订单相关的参数值，用于组成一条一条的电子面单
                DataRow[] rowCainiaoPrintParameters =
                    dt_Params.Select(string.Format("UnknownPuReceiptID='{0}'", rowKS_Print["三无商品收退货单号"])); //获取对应的配置参数
                // Each print row needs its own parameter row. When several rows match, only the
                // first one is used.
                if (rowCainiaoPrintParameters.Length == 0)
                {
                    XtraMessageBox.Show(string.Format("未找到订单[三无商品收退货单号={0}]所对应的电子面单信息!", rowKS_Print["三无商品收退货单号"]),
                        "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    return false;
                }
                // The dictionary is keyed by DataRow instance, so each print row is added once,
                // even when two rows carry the same receipt number.
                printDataRows.Add(rowKS_Print, rowCainiaoPrintParameters[0]);
            }

            List<PrintContent> printDatas = new List<PrintContent>();
            foreach (KeyValuePair<DataRow, DataRow> entry in printDataRows)
            {
                DataRow rowKS_Print = entry.Key;
                DataRow rowCainiaoPrintParameter = entry.Value;
                PrintContent printData = new PrintContent
                {
                    ProductType = "",//商品类型
                    ShortAddress = GetStringTrimEnd(rowCainiaoPrintParameter["ShortAddress"]),
                    PackageCenterName = GetStringTrimEnd(rowCainiaoPrintParameter["PackageCenterName"]),
                    PackageCenterCode = GetStringTrimEnd(rowCainiaoPrintParameter["PackageCenterCode"]),
                    SendName = GetStringTrimEnd(rowKS_Print["寄件人姓名"]),
                    SendPhone = GetStringTrimEnd(rowKS_Print["寄件人手机"]) + "  " + GetStringTrimEnd(rowKS_Print["寄件人电话"]),
                    ShippingAddress = GetStringTrimEnd(rowKS_Print["寄件人地址"]),
                    ConsigneeName = GetStringTrimEnd(rowKS_Print["收件人姓名"]),
                    ConsigneePhone = GetStringTrimEnd(rowKS_Print["收件人手机"]),
                    ConsigneeAddress = MapConsigneeAddress(GetStringTrimEnd(rowKS_Print["省份"]),
                        GetStringTrimEnd(rowKS_Print["城市"]),
                        GetStringTrimEnd(rowKS_Print["区县"]),
                        GetStringTrimEnd(rowKS_Print["收件人详细地址"])),
                    ShippingBranchName = GetStringTrimEnd(rowCainiaoPrintParameter["ShippingBranchName"]),
                    ShippingBranchCode = GetStringTrimEnd(rowCainiaoPrintParameter["ShippingBranchCode"]),
                    ExtSendDate = "",   //预约派件时间
                    ExtSfBizType = "",  //增值服务标识
                    ShippingAddressCity = "",   //可用店铺所在地市填充，若预约签收时间无值，此处请留空
                    WaybillCode = GetStringTrimEnd(rowKS_Print["快递单"])
                };
                // The column check lets data sets without a payment-method column skip cash on
                // delivery quietly.
                if (rowKS_Print.Table.Columns.Contains("付款方式") && GetStringTrimEnd(rowKS_Print["付款方式"]) == "货到付款")
                {
                    // The order amount is formatted with two decimals. For example, 12.5 becomes
                    // "¥12.50".
                    string ExtPayment = "¥" + Convert.ToDecimal(rowKS_Print["订单金额"]).ToString("0.00");
                    printData.PrintSeviceContentList.Add(new PrintSeviceContent()
                    {
                        Key = EPrintSeviceContent.COD,
                        Value = ExtPayment
                    });
                }

                // Returns null when no SettingJson is configured. The Printer then receives no
                // seller-defined fields.
                List<SellerDefinitonParameter> sellerDefintionContents = GetSellerDefinitonContent(ds, dsGetCaiNiaoPrintParameter, rowCainiaoPrintParameter, GetStringTrimEnd(rowKS_Print["三无商品收退货单号"]));
                printData.SellerDefinitonContents = sellerDefintionContents;
                if (printData.ExtSendDate.Length > 0)
                {
                    printData.PrintSeviceContentList.Add(new PrintSeviceContent()
                    {
                        Key = EPrintSeviceContent.YYTime,
                        Value = printData.ExtSendDate
                    });
                }

                // The INI values are loaded first. The courier code, config and printer name from
                // the server are then set after them, so they always win over the INI.
                LoadIni(printData.InitParameter);
                //强制使用指定的值
                printData.InitParameter.CP_CODE = GetStringTrimEnd(rowCainiaoPrintParameter["CpCode"]);
                printData.InitParameter.CONFIG = GetStringTrimEnd(rowCainiaoPrintParameter["PrintConfig"]);
                printData.InitParameter.PrinterName = printerName;
                printDatas.Add(printData);
            }
            // Identity comes from the single distinct row verified above.
            PrinterIdentityParameter identityParam = new PrinterIdentityParameter
			        {
			            AppKey = GetStringTrimEnd(distinctUserDt.Rows[0]["AppKey"]),
			            Seller_ID = GetStringTrimEnd(distinctUserDt.Rows[0]["RealUserId"])
			        };
            // The seller id is checked only after all content has been built. A missing id still
            // stops the print before anything reaches the printer.
            if (string.IsNullOrEmpty(identityParam.Seller_ID))
            {
                XtraMessageBox.Show("请在平台设置界面设置“淘宝店铺ID”!", "提示", MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                return false;
            }
            // Every PrintContent is added before Print or Preview, so all waybills go out in one
            // job.
            Printer printer = new Printer(identityParam, null);
            printer.AddPrintContent(printDatas);
            if (isPreview)
            {
                printer.Preview();
            }
            else
            {
                printer.Print();
            }

            return true;
        }

        /// <summary>
        /// 获取平台设置的特殊参数
        /// </summary>
        /// <returns></returns>
        private List<SellerDefinitonParameter> GetSellerDefinitonContent(DataSet dsKS_Print, DataSet dsCaiNiaoParams, DataRow rowCaiNiaoPrintParameter, string unknownPuReceiptID)
        {
            // A missing column and an empty value both return null, not an empty list.
            if (!rowCaiNiaoPrintParameter.Table.Columns.Contains("SettingJson"))
            {
                return null;
            }
            string SettingJson = GetStringTrimEnd(rowCaiNiaoPrintParameter["SettingJson"]);
            if (string.IsNullOrEmpty(SettingJson))
            {
                return null;
            }
            List<SellerDefinitonParameter> sellerDefintionContents = new List<SellerDefinitonParameter>();
            // The setting text must be a JSON object with a "SettingJson" array. Each element
            // describes one printed field and its position.
            JObject joHeader = (JObject)JsonConvert.DeserializeObject(SettingJson);
            foreach (JToken joItem in joHeader["SettingJson"])
            {
                // Only entries whose InUsing is exactly "1" are printed. Others are skipped
                // without any check.
                if (GetStringTrimEnd(joItem["InUsing"]) != "1")
                {
                    continue;
                }
                string value = GetStringTrimEnd(joItem["Value"]);
                if (GetStringTrimEnd(joItem["ValueType"]) == "1")//取值类型：[1、平台接口参数（表名+字段），2、固定值，3、运行环境参数，4表达式，如果结尾有ROW_NUMBER表示商品行数（递加）]
                {
                    string valueFrom = GetStringTrimEnd(joItem["ValueFrom"]); //如果类型为1时，才有取值空间
                    DataRow[] rows = null;
                    // The table named by ValueFrom is looked up in the print data first and then
                    // in the parameter data. Each is filtered by its own receipt column. A name
                    // found in neither throws, which aborts the whole print.
                    if (dsKS_Print.Tables.Contains(valueFrom))
                    {
                        rows = dsKS_Print.Tables[valueFrom].Select(string.Format("三无商品收退货单号='{0}'", unknownPuReceiptID));
                    }
                    else if (dsCaiNiaoParams.Tables.Contains(valueFrom))
                    {
                        rows = dsCaiNiaoParams.Tables[valueFrom].Select(string.Format("UnknownPuReceiptID='{0}'", unknownPuReceiptID));
                    }
                    else
                    {
                        throw new ArgumentException("打印数据集中不包含表：" + valueFrom);
                    }
                    // Value acts as the placeholder template here, filled once for each matched
                    // row.
                    value = GetFormatValue(rows, value);
                }
                else if (GetStringTrimEnd(joItem["ValueType"]) == "3")
                {
                    // For type 3, Value is a DateTime format string. An empty Value gives the
                    // current date as yyyy-MM-dd.
                    value = DateTime.Now.ToString(string.IsNullOrEmpty(value) ? "yyyy-MM-dd" : value);
                }
                SellerDefinitonParameter sellerDefintionContent = new SellerDefinitonParameter();
                // PrintType must be an integer string. A missing or non-numeric value makes
                // int.Parse throw.
                sellerDefintionContent.PrintType = (EPrintType)(int.Parse(GetStringTrimEnd(joItem["PrintType"])));
                sellerDefintionContent.Value = value;
                sellerDefintionContent.Top = GetStringTrimEnd(joItem["Top"]);
                sellerDefintionContent.Left = GetStringTrimEnd(joItem["Left"]);
                sellerDefintionContent.Width = GetStringTrimEnd(joItem["Width"]);
                sellerDefintionContent.Height = GetStringTrimEnd(joItem["Height"]);
                sellerDefintionContent.CodeType = GetStringTrimEnd(joItem["CodeType"]);
                sellerDefintionContents.Add(sellerDefintionContent);
            }
            return sellerDefintionContents;
        }

        /// <summary>
        /// 获取格式化的值
        /// </summary>
        /// <param name="rows"></param>
        /// <param name="format">形如"{ROW_NUMBER}.{GoodsNumbe}"</param>
        /// <returns></returns>
        private string GetFormatValue(DataRow[] rows, string format)
        {
            // Builds one line per row by filling the template's {Name} placeholders from that row.
            // The lines are joined with Environment.NewLine.
            StringBuilder sbFormatValue = new StringBuilder();
            // The lazy match keeps "{A}.{B}" as two placeholders instead of one span from the
            // first brace to the last.
            Regex regex = new Regex(@"\{.*?\}");
            MatchCollection matches = regex.Matches(format);
            // Counts rows from 1. For example, "{ROW_NUMBER}.{GoodsName}" over rows A and B gives
            // "1.A" and "2.B" on separate lines.
            int ROW_NUMBER = 0;
            foreach (DataRow row in rows)
            {
                ROW_NUMBER++;
                // Each row starts from the raw template, so values from earlier rows do not leak
                // into later ones.
                string value = format;
                foreach (Group group in matches)
                {
                    string groupFormat = group.Value;  //{ROW_NUMBER}
                    groupFormat = groupFormat.Remove(0, 1);  //ROW_NUMBER}
                    groupFormat = groupFormat.Remove(groupFormat.Length - 1, 1); //ROW_NUMBER

                    //这有一个特殊项是ROW_NUMBER
                    value = value.Replace(group.Value, groupFormat == "ROW_NUMBER" ? ROW_NUMBER.ToString() : GetStringTrimEnd(row[groupFormat]));
                }
                if (sbFormatValue.Length > 0)
                {
                    sbFormatValue.AppendLine();
                }
                sbFormatValue.Append(value);
            }
            return sbFormatValue.ToString();
        }

        private string MapConsigneeAddress(string province, string city, string district, string address)
        {
            // Dots and both ASCII and full-width commas are stripped from both ends. A null
            // address becomes empty.
            String fullAddress = (address ?? string.Empty).Trim(new char[] { '.', ',', '，' });
            // Province, city and district are added only when the address lacks the province
            // prefix. For example, P, C, D and "Road 1," give "PCDRoad 1". An empty province
            // matches every address, so nothing is added.
            if (!fullAddress.StartsWith(province)) //如果地址不是以省份开头，将完整收件地址加上省市区
            {
                fullAddress = province + city + district + fullAddress;
            }
            return fullAddress;
        }


        /// <summary>
        /// 载入打印配置的相关参数
        /// </summary>
        private void LoadIni(PrinterInitParameter printerInitParameter)
        {
            decimal decimalValue;
            string value = Tool.ReadIni("CaiNiaoPrintEx",
                "CaiNiaoPrintEx",
                "IsPrintLogo");
            // Each numeric key overrides the printer default only when it is present and parses as
            // a decimal. The logo flag is true only for a value equal to 1, such as "1" or "1.0".
            if (!string.IsNullOrEmpty(value) && decimal.TryParse(value, out decimalValue))
            {
                printerInitParameter.IsPrintLogo = (decimalValue == decimal.One);
            }

            value = Tool.ReadIni("CaiNiaoPrintEx",
                "CaiNiaoPrintEx",
                "Top");
            if (!string.IsNullOrEmpty(value) && decimal.TryParse(value, out decimalValue))
            {
                printerInitParameter.Top = decimalValue;
            }
            value = Tool.ReadIni("CaiNiaoPrintEx",
                "CaiNiaoPrintEx",
                "Left");
            if (!string.IsNullOrEmpty(value) && decimal.TryParse(value, out decimalValue))
            {
                printerInitParameter.Left = decimalValue;
            }
            value = Tool.ReadIni("CaiNiaoPrintEx",
                "CaiNiaoPrintEx",
                "Width");
            if (!string.IsNullOrEmpty(value) && decimal.TryParse(value, out decimalValue))
            {
                printerInitParameter.Width = decimalValue;
            }
            value = Tool.ReadIni("CaiNiaoPrintEx",
                "CaiNiaoPrintEx",
                "Height");
            if (!string.IsNullOrEmpty(value) && decimal.TryParse(value, out decimalValue))
            {
                printerInitParameter.Height = decimalValue;
            }

            value = Tool.ReadIni("CaiNiaoPrintEx",
                "CaiNiaoPrintEx",
                "SellerDefinitonKey");
            // The two seller-definition keys are plain strings, taken whenever they are not empty.
            if (!string.IsNullOrEmpty(value))
            {
                printerInitParameter.SellerDefinitonKey = value;
            }
            value = Tool.ReadIni("CaiNiaoPrintEx",
                "CaiNiaoPrintEx",
                "SellerDefinitonConfig");
            if (!string.IsNullOrEmpty(value))
            {
                printerInitParameter.SellerDefinitonConfig = value;
            }
        }

        /// <summary>
        /// 填充运单号
        /// </summary>
        /// <param name="unknownPuReceiptID"></param>
        /// <param name="lgcId"></param>
        /// <param name="lgcName"></param>
        /// <param name="eBilType"></param>
        private bool FillExpressEBill(string unknownPuReceiptID, string lgcId, string lgcName, out int eBilType)
        {
            // The request DataSet always holds one table with the single receipt id. The API
            // courier case adds a second table of connection settings.
            DataTable dtUnknownPuReceiptIDLists = new DataTable("dtUnknownPuReceiptID");
            dtUnknownPuReceiptIDLists.Columns.Add("UnknownPuReceiptID");
            DataSet dsUnknownPuReceiptIDLists = new DataSet();
            dsUnknownPuReceiptIDLists.Tables.Add(dtUnknownPuReceiptIDLists);
            string ConfigureIsSFAPI = Torvoza.KingShop.Common.Common.ReadAppSetting("isSFAPI");
            // API mode requires the isSFAPI app setting to be "true" in any letter case, and the
            // courier display name to contain the configured marker text.
            bool isSF = ((!String.IsNullOrEmpty(ConfigureIsSFAPI)) && ConfigureIsSFAPI.ToUpper() == "TRUE") && lgcName.Contains("顺丰");
            if (isSF)
            {
                eBilType = 2;
                // The five connection values are read from app settings on each call and sent in
                // one row named SFApiInfo.
                DataTable dtLgcList = new DataTable("SFApiInfo");
                dtLgcList.Columns.Add("SFUrl");
                dtLgcList.Columns.Add("AccessCode");
                dtLgcList.Columns.Add("CheckWork");
                dtLgcList.Columns.Add("CustID");
                dtLgcList.Columns.Add("ExpressType");
                DataRow drLgcList = dtLgcList.NewRow();
                drLgcList["SFUrl"] = Torvoza.KingShop.Common.Common.ReadAppSetting("SFUrl");
                drLgcList["AccessCode"] = Torvoza.KingShop.Common.Common.ReadAppSetting("AccessCode");
                drLgcList["CheckWork"] = Torvoza.KingShop.Common.Common.ReadAppSetting("CheckWork");
                drLgcList["CustID"] = Torvoza.KingShop.Common.Common.ReadAppSetting("CustID");
                drLgcList["ExpressType"] = Torvoza.KingShop.Common.Common.ReadAppSetting("ExpressType");
                dtLgcList.Rows.Add(drLgcList);
                dsUnknownPuReceiptIDLists.Tables.Add(dtLgcList);
            }
            else
            {
                eBilType = 1;
            }

            DataRow drOrderLists = dtUnknownPuReceiptIDLists.NewRow();
            drOrderLists["UnknownPuReceiptID"] = unknownPuReceiptID;
            dtUnknownPuReceiptIDLists.Rows.Add(drOrderLists);
            // The server returns an empty string on success. Any text is an error, which is shown
            // before returning false.
            string errorMessage = KS2_UnknownPuReceipt.FillUnknownExpressEBill(dsUnknownPuReceiptIDLists, eBilType).Result;
            if (!string.IsNullOrEmpty(errorMessage))
            {
                BusinessCommon.ShowMessage(errorMessage, "");
                return false;
            }
            return true;
        } 

        /// <summary>
        /// 返回需要更新打印表的值
        /// </summary>
        /// <param name="resultSet"></param>
        /// <returns></returns>
        internal static DataSet GetPrintExpressInfo(DataSet resultSet)
        {
            // Builds one row per print-data row, so each printed receipt's waybill number and
            // courier is recorded by ModifyPrintInfo.
            DataTable dtKS_UpdatePrint = new DataTable("KS2_UpdatePrint");
            dtKS_UpdatePrint.Columns.Add("UnknownPuReceiptID");
            dtKS_UpdatePrint.Columns.Add("ExpressNo");
            dtKS_UpdatePrint.Columns.Add("LogisticsID");
            DataRow drKS_UpdatePrint;
            foreach (DataRow dr in resultSet.Tables[0].Rows)
            {
                drKS_UpdatePrint = dtKS_UpdatePrint.NewRow();
                drKS_UpdatePrint["UnknownPuReceiptID"] = dr["三无商品收退货单号"];
                drKS_UpdatePrint["ExpressNo"] = dr["快递单"];
                drKS_UpdatePrint["LogisticsID"] = dr["物流公司编号"];
                dtKS_UpdatePrint.Rows.Add(drKS_UpdatePrint);
            }
            DataSet dsUpdatePrint = new DataSet();
            dsUpdatePrint.Tables.Add(dtKS_UpdatePrint);
            return dsUpdatePrint;
        }  
        #endregion
        /// <summary>
        /// Turns null and DBNull into an empty string. Only trailing whitespace is removed, and
        /// leading spaces are kept.
        /// </summary>
        private string GetStringTrimEnd(object obj)
        {
            if (obj == null || obj == DBNull.Value)
            {
                return string.Empty;
            }
            return obj.ToString().TrimEnd();
        } 

        #region Windows Form Designer generated code

        /// <summary>
        /// Holds designer-created components and is released in Dispose.
        /// </summary>
        private IContainer components = null;
        private SimpleButton btnScanPrint;
        private LookUpEdit lueLogistics;
        private Label label1;
        private SimpleButton btnEPrint;
        private SimpleButton btnEPreview;

        /// <summary>
        /// Disposes the container only on explicit disposal, not when called from a finalizer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Wires the three buttons and the Load handler. The lookup's tab index 1 puts it first,
        /// and EnterMoveNextControl moves focus to the print button on Enter.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnScanPrint = new SimpleButton();
            this.lueLogistics = new LookUpEdit();
            this.label1 = new Label();
            this.btnEPrint = new SimpleButton();
            this.btnEPreview = new SimpleButton();
            ((ISupportInitialize)(this.lueLogistics.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // btnScanPrint
            // 
            this.btnScanPrint.Location = new Point(164, 56);
            this.btnScanPrint.Name = "btnScanPrint";
            this.btnScanPrint.Size = new Size(111, 23);
            this.btnScanPrint.TabIndex = 3;
            this.btnScanPrint.Text = "扫描打印";
            this.btnScanPrint.Click += new EventHandler(this.btnScanPrint_Click);
            // 
            // lueLogistics
            // 
            this.lueLogistics.EnterMoveNextControl = true;
            this.lueLogistics.Location = new Point(91, 21);
            this.lueLogistics.Name = "lueLogistics";
            this.lueLogistics.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.lueLogistics.Size = new Size(184, 20);
            this.lueLogistics.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(30, 24);
            this.label1.Name = "label1";
            this.label1.Size = new Size(55, 14);
            this.label1.TabIndex = 3;
            this.label1.Text = "快递公司";
            // 
            // btnEPrint
            // 
            this.btnEPrint.Location = new Point(33, 56);
            this.btnEPrint.Name = "btnEPrint";
            this.btnEPrint.Size = new Size(111, 23);
            this.btnEPrint.TabIndex = 2;
            this.btnEPrint.Text = "电子面单打印";
            this.btnEPrint.Click += new EventHandler(this.btnEPrint_Click);
            // 
            // btnEPreview
            // 
            this.btnEPreview.Location = new Point(33, 85);
            this.btnEPreview.Name = "btnEPreview";
            this.btnEPreview.Size = new Size(111, 23);
            this.btnEPreview.TabIndex = 4;
            this.btnEPreview.Text = "电子面单预览";
            this.btnEPreview.Click += new EventHandler(this.btnEPreview_Click);
            // 
            // frmSelectLogistics
            // 
            this.AutoScaleDimensions = new SizeF(7F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(307, 122);
            this.Controls.Add(this.btnEPreview);
            this.Controls.Add(this.btnEPrint);
            this.Controls.Add(this.btnScanPrint);
            this.Controls.Add(this.lueLogistics);
            this.Controls.Add(this.label1);
            this.Name = "frmSelectLogistics";
            this.Text = "选择快递公司";
            this.Load += new EventHandler(this.frmSelectLogistics_Load);
            ((ISupportInitialize)(this.lueLogistics.Properties)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
