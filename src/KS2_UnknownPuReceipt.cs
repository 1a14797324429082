/*
 * Data operations on unknown-goods receipt/return documents: reading their print data, saving the
 * courier, obtaining electronic waybill numbers over HTTP from Cainiao or SF, collecting Cainiao
 * cloud-print parameters and recording a print. The Task-returning methods run synchronously and
 * hand back an already completed task, so a caller's .Result returns at once.
 * FillUnknownExpressEBill and GetCaiNiaoPrintParameter take receipt ids from the
 * UnknownPuReceiptID column of the first table of the set they are given. The waybill number and
 * sorting data that the fill stores on the receipt row are what the parameter query reads back.
 * Expected failures come back as a message string, with "" meaning success.
 */
using System.Data;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Torvoza.Fgs.Agent;

namespace Torvoza.Kingshop.Agent
{
    /// <summary>
    /// 三无商品收退货单
    /// </summary>
    public static class KS2_UnknownPuReceipt
    {
        /// <summary>
        /// 取快递单打印数据：KS2_Print为单据，KS2_PrintGoods为单据的商品
        /// </summary>
        public static Task<DataSet> GetExpreePrintData(string unknownPuReceiptID, string userID)
        {
            DataSet ds = new DataSet();
            // Columns are aliased to Chinese captions, so callers address fields by those names;
            // the scan dialog, for one, sets 快递单. The LEFT JOIN keeps a receipt whose courier is
            // missing from KS2_Logistics, with 物流公司 as NULL.
            ds.Tables.Add(Generic.Query("KS2_Print", @"SELECT r.UnknownPuReceiptID AS 三无商品收退货单号, r.ExpressNo AS 快递单,
                r.LogisticsID AS 物流公司编号, l.LogisticsName AS 物流公司, r.SendName AS 寄件人姓名, r.SendMobile AS 寄件人手机,
                r.SendPhone AS 寄件人电话, r.SendAddress AS 寄件人地址, r.ReceiverName AS 收件人姓名, r.ReceiverMobile AS 收件人手机,
                r.Province AS 省份, r.City AS 城市, r.District AS 区县, r.ReceiverAddress AS 收件人详细地址,
                r.PayType AS 付款方式, r.OrderAmount AS 订单金额
                FROM KS2_UnknownPuReceipt r LEFT JOIN KS2_Logistics l ON l.LogisticsID = r.LogisticsID
                WHERE r.UnknownPuReceiptID = @id", "@id", unknownPuReceiptID));
            // Goods rows are ordered by RowID, so the printed list keeps entry order. Both tables
            // carry the receipt id column.
            ds.Tables.Add(Generic.Query("KS2_PrintGoods", @"SELECT UnknownPuReceiptID AS 三无商品收退货单号, GoodsName AS 商品名称, Quantity AS 数量
                FROM KS2_UnknownPuReceiptGoods WHERE UnknownPuReceiptID = @id ORDER BY RowID", "@id", unknownPuReceiptID));
            return Task.FromResult(ds);
        }

        /// <summary>
        /// 保存单据的快递公司
        /// </summary>
        public static void UpdateReturnLogistics(string unknownPuReceiptID, string logisticsID)
        {
            // The row count is not checked, so an unknown id updates nothing and raises no error.
            Generic.Execute("UPDATE KS2_UnknownPuReceipt SET LogisticsID = @lgc WHERE UnknownPuReceiptID = @id",
                "@lgc", logisticsID, "@id", unknownPuReceiptID);
        }

        /// <summary>
        /// 填充电子面单号：1 菜鸟电子面单，2 顺丰接口(SFApiInfo表)。已有单号的单据保留原单号。
        /// 全部成功返回""，否则返回要提示的信息
        /// </summary>
        public static Task<string> FillUnknownExpressEBill(DataSet ds, int eBilType)
        {
            // Receipts are processed in order, and the first failure returns at once. Receipts
            // before it keep the numbers already saved, and later ones are not attempted.
            foreach (DataRow drID in ds.Tables[0].Rows)
            {
                string id = drID["UnknownPuReceiptID"].ToString();
                DataTable dt = Generic.Query("KS2_UnknownPuReceipt", @"SELECT r.*, c.CpCode, c.AppKey, c.RealUserId
                    FROM KS2_UnknownPuReceipt r LEFT JOIN KS2_LogisticsCaiNiao c ON c.LogisticsID = r.LogisticsID
                    WHERE r.UnknownPuReceiptID = @id", "@id", id);
                if (dt.Rows.Count == 0)
                {
                    return Task.FromResult(string.Format("没有找到三无商品收退货单[{0}]！", id));
                }
                DataRow dr = dt.Rows[0];
                // A receipt that already has a number is skipped without a request. A NULL
                // ExpressNo reads as "" through ToString, so NULL and empty both count as having
                // no number.
                if (dr["ExpressNo"].ToString() != "")
                {
                    continue;
                }
                JObject request = new JObject();
                request["sender"] = new JObject { { "name", dr["SendName"].ToString() }, { "mobile", dr["SendMobile"].ToString() },
                    { "phone", dr["SendPhone"].ToString() }, { "address", dr["SendAddress"].ToString() } };
                request["receiver"] = new JObject { { "name", dr["ReceiverName"].ToString() }, { "mobile", dr["ReceiverMobile"].ToString() },
                    { "province", dr["Province"].ToString() }, { "city", dr["City"].ToString() },
                    { "district", dr["District"].ToString() }, { "address", dr["ReceiverAddress"].ToString() } };
                string url;
                if (eBilType == 2)
                {
                    // For SF the account settings come from the first row of the caller's
                    // SFApiInfo table, which must be present. AccessCode, CheckWork, CustID and
                    // ExpressType become top-level request fields beside sender and receiver, and
                    // SFUrl is the endpoint.
                    DataRow drSF = ds.Tables["SFApiInfo"].Rows[0];
                    foreach (string key in new string[] { "AccessCode", "CheckWork", "CustID", "ExpressType" })
                    {
                        request[key] = drSF[key].ToString();
                    }
                    url = drSF["SFUrl"].ToString();
                }
                else
                {
                    // Any eBilType other than 2 takes the Cainiao path. Because of the LEFT JOIN,
                    // a courier without a KS2_LogisticsCaiNiao row gives CpCode NULL, which reads
                    // as "" and stops the run with a message.
                    if (dr["CpCode"].ToString() == "")
                    {
                        return Task.FromResult(string.Format("快递公司[{0}]没有设置菜鸟电子面单参数！", dr["LogisticsID"]));
                    }
                    request["cpCode"] = dr["CpCode"].ToString();
                    request["appKey"] = dr["AppKey"].ToString();
                    request["sellerId"] = dr["RealUserId"].ToString();
                    url = Torvoza.KingShop.Common.Common.ReadAppSetting("CaiNiaoWaybillUrl");
                }
                JObject answer;
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        client.Encoding = Encoding.UTF8;
                        client.Headers[HttpRequestHeader.ContentType] = "application/json";
                        // The request is posted as UTF-8 JSON. The reply must be a JSON object, or
                        // JObject.Parse throws, and that exception is not caught here.
                        answer = JObject.Parse(client.UploadString(url, request.ToString()));
                    }
                }
                catch (WebException ex)
                {
                    // Only transport and HTTP-status failures (WebException) are turned into a
                    // message. The receipt keeps no number.
                    return Task.FromResult(ex.Message);
                }
                // A refusal from the service is a reply with an error field, and its text is
                // returned as the message.
                if (answer["error"] != null)
                {
                    return Task.FromResult((string)answer["error"]);
                }
                // An SF reply carries only waybillCode, so the sorting fields come back null and
                // are stored as NULL through CreateCommand's null-to-DBNull rule.
                Generic.Execute(@"UPDATE KS2_UnknownPuReceipt SET ExpressNo = @no, ShortAddress = @sa, PackageCenterName = @pcn,
                    PackageCenterCode = @pcc, ShippingBranchName = @sbn, ShippingBranchCode = @sbc WHERE UnknownPuReceiptID = @id",
                    "@no", (string)answer["waybillCode"], "@sa", (string)answer["shortAddress"],
                    "@pcn", (string)answer["packageCenterName"], "@pcc", (string)answer["packageCenterCode"],
                    "@sbn", (string)answer["branchName"], "@sbc", (string)answer["branchCode"], "@id", id);
            }
            return Task.FromResult(string.Empty);
        }

        /// <summary>
        /// 菜鸟云打印参数：快递公司的菜鸟设置和单号的分拣信息
        /// </summary>
        public static Task<DataSet> GetCaiNiaoPrintParameter(DataSet ds)
        {
            DataTable dtParam = new DataTable("KS2_CaiNiaoPrintParameter");
            foreach (DataRow drID in ds.Tables[0].Rows)
            {
                // This is an inner JOIN, so a receipt whose courier has no KS2_LogisticsCaiNiao
                // row adds nothing, and the result can have fewer rows than the input. Merging
                // into the empty table takes its columns from the first result and appends the
                // rows.
                dtParam.Merge(Generic.Query("KS2_CaiNiaoPrintParameter", @"SELECT r.UnknownPuReceiptID, c.AppKey, c.RealUserId, c.CpCode,
                    r.ShortAddress, r.PackageCenterName, r.PackageCenterCode, r.ShippingBranchName, r.ShippingBranchCode,
                    c.PrintConfig, c.SettingJson
                    FROM KS2_UnknownPuReceipt r JOIN KS2_LogisticsCaiNiao c ON c.LogisticsID = r.LogisticsID
                    WHERE r.UnknownPuReceiptID = @id", "@id", drID["UnknownPuReceiptID"].ToString()));
            }
            DataSet dsParam = new DataSet();
            dsParam.Tables.Add(dtParam);
            return Task.FromResult(dsParam);
        }

        /// <summary>
        /// 保存快递单号和快递公司，并记录打印(打印人、时间、次数)。成功返回""，否则返回信息
        /// </summary>
        public static Task<string> ModifyPrintInfo(DataSet ds, string userID)
        {
            foreach (DataRow dr in ds.Tables["KS2_UpdatePrint"].Rows)
            {
                // Each call adds one to PrintCount, reprints included. PrintTime comes from the
                // database server's clock, not the client's.
                int count = Generic.Execute(@"UPDATE KS2_UnknownPuReceipt SET ExpressNo = @no, LogisticsID = @lgc,
                    PrintUserID = @user, PrintTime = NOW(), PrintCount = PrintCount + 1 WHERE UnknownPuReceiptID = @id",
                    "@no", dr["ExpressNo"], "@lgc", dr["LogisticsID"], "@user", userID, "@id", dr["UnknownPuReceiptID"]);
                // Zero affected rows is taken to mean the id does not exist. Rows updated earlier
                // in the loop stay updated.
                if (count == 0)
                {
                    return Task.FromResult(string.Format("没有找到三无商品收退货单[{0}]！", dr["UnknownPuReceiptID"]));
                }
            }
            return Task.FromResult(string.Empty);
        }
    }
}
