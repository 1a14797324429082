// Stand-in for the CaiNiaoPrintEx cloud print component (a printer device): Print and Preview
// write the whole job they were given as JSON into the spool folder beside the program.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CaiNiaoPrintEx
{
    public enum EPrintSeviceContent
    {
        COD,
        YYTime
    }

    public enum EPrintType
    {
        Text = 1,
        BarCode = 2,
        QRCode = 3
    }

    public class PrintSeviceContent
    {
        public EPrintSeviceContent Key { get; set; }
        public string Value { get; set; }
    }

    public class SellerDefinitonParameter
    {
        public EPrintType PrintType { get; set; }
        public string Value { get; set; }
        public string Top { get; set; }
        public string Left { get; set; }
        public string Width { get; set; }
        public string Height { get; set; }
        public string CodeType { get; set; }
    }

    public class PrinterInitParameter
    {
        public bool IsPrintLogo { get; set; }
        public decimal Top { get; set; }
        public decimal Left { get; set; }
        public decimal Width { get; set; }
        public decimal Height { get; set; }
        public string SellerDefinitonKey { get; set; }
        public string SellerDefinitonConfig { get; set; }
        public string CP_CODE { get; set; }
        public string CONFIG { get; set; }
        public string PrinterName { get; set; }
    }

    public class PrinterIdentityParameter
    {
        public string AppKey { get; set; }
        public string Seller_ID { get; set; }
    }

    public class PrintContent
    {
        public PrintContent()
        {
            PrintSeviceContentList = new List<PrintSeviceContent>();
            SellerDefinitonContents = new List<SellerDefinitonParameter>();
            InitParameter = new PrinterInitParameter();
        }

        public string ProductType { get; set; }
        public string ShortAddress { get; set; }
        public string PackageCenterName { get; set; }
        public string PackageCenterCode { get; set; }
        public string SendName { get; set; }
        public string SendPhone { get; set; }
        public string ShippingAddress { get; set; }
        public string ConsigneeName { get; set; }
        public string ConsigneePhone { get; set; }
        public string ConsigneeAddress { get; set; }
        public string ShippingBranchName { get; set; }
        public string ShippingBranchCode { get; set; }
        public string ExtSendDate { get; set; }
        public string ExtSfBizType { get; set; }
        public string ShippingAddressCity { get; set; }
        public string WaybillCode { get; set; }
        public List<PrintSeviceContent> PrintSeviceContentList { get; set; }
        public List<SellerDefinitonParameter> SellerDefinitonContents { get; set; }
        public PrinterInitParameter InitParameter { get; set; }
    }

    public class Printer
    {
        public PrinterIdentityParameter Identity { get; private set; }
        public List<PrintContent> Contents { get; private set; }

        public Printer(PrinterIdentityParameter identity, object owner)
        {
            Identity = identity;
            Contents = new List<PrintContent>();
        }

        public void AddPrintContent(List<PrintContent> contents)
        {
            Contents.AddRange(contents);
        }

        /// <summary>
        /// In this stub Print and Preview send nothing to a printer or to the screen, and
        /// InitParameter.PrinterName is not used. The whole Printer, Identity included, only
        /// becomes a JSON file, unlike a real print component, which prints or shows a preview.
        /// </summary>
        public void Print()
        {
            Spool.Write("cainiao_print", ".json", JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter()));
        }

        public void Preview()
        {
            Spool.Write("cainiao_preview", ".json", JsonConvert.SerializeObject(this, Formatting.Indented, new StringEnumConverter()));
        }
    }

    /// <summary>
    /// The spool folder beside the program, where the print stand-ins leave their jobs.
    /// </summary>
    public static class Spool
    {
        public static string Folder
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "spool"); }
        }

        public static string Write(string name, string extension, string content)
        {
            Directory.CreateDirectory(Folder);
            string path = Path.Combine(Folder, name + "_" + DateTime.Now.Ticks + extension);
            File.WriteAllText(path, content);
            return path;
        }
    }
}
