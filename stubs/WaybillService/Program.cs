// Stand-in for the couriers' e-waybill APIs (Cainiao's and SF's): a small HTTP service on
// 127.0.0.1 that issues a new waybill number for each request.
//   POST /cainiao/waybill {cpCode, appKey, sellerId, sender, receiver}
//     -> {waybillCode, shortAddress, packageCenterName, packageCenterCode, branchName, branchCode}
//   POST /sf/order {AccessCode, CheckWork, CustID, ExpressType, sender, receiver} -> {waybillCode}
//   A refused request gets {error}.
using System;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace WaybillService
{
    static class Program
    {
        private static long counter = DateTimeOffset.UtcNow.ToUnixTimeSeconds() * 1000;

        static void Main(string[] args)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:8687/");
            listener.Start();
            Console.WriteLine("waybill service listening");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                JObject answer;
                try
                {
                    string body = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd();
                    answer = Answer(context.Request.Url.AbsolutePath, JObject.Parse(body));
                }
                catch (Exception ex)
                {
                    answer = new JObject { { "error", ex.Message } };
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer.ToString());
                context.Response.ContentType = "application/json; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private static JObject Answer(string path, JObject request)
        {
            JObject receiver = (JObject)request["receiver"] ?? new JObject();
            if (path == "/sf/order")
            {
                if (string.IsNullOrEmpty((string)request["AccessCode"]) || string.IsNullOrEmpty((string)request["CheckWork"]))
                {
                    return new JObject { { "error", "顺丰接口验证失败：AccessCode或CheckWork为空" } };
                }
                return new JObject { { "waybillCode", "SF" + ++counter } };
            }
            if (path != "/cainiao/waybill")
            {
                return new JObject { { "error", "未知接口：" + path } };
            }
            string cpCode = (string)request["cpCode"];
            string province = (string)receiver["province"];
            string city = (string)receiver["city"];
            string district = (string)receiver["district"];
            if (string.IsNullOrEmpty(cpCode) || string.IsNullOrEmpty(province) || string.IsNullOrEmpty(city))
            {
                return new JObject { { "error", "菜鸟电子面单：缺少快递公司编码或收件人省市" } };
            }
            // 分拣信息由收件地址得出：大头笔为市和区县，集包地按省市，网点按区县
            return new JObject
            {
                { "waybillCode", cpCode + ++counter },
                { "shortAddress", city + " " + district },
                { "packageCenterName", province + city + "集包地" },
                { "packageCenterCode", Code(province + city) },
                { "branchName", city + district + "网点" },
                { "branchCode", cpCode + Code(province + city + district) }
            };
        }

        /// <summary>
        /// Sorting codes here are a hash of the address text, not courier routing data. Each
        /// character does code = (code*31 + char) % 1000000, and the result is padded to six
        /// digits, so the same address always gives the same code.
        /// </summary>
        private static string Code(string text)
        {
            int code = 0;
            foreach (char c in text)
            {
                code = (code * 31 + c) % 1000000;
            }
            return code.ToString("D6");
        }
    }
}
