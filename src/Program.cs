/*
 * Entry point: takes the receipt id and the user id from the command line, stores the user
 * globally, then shows the courier dialog modally for that receipt.
 */
using System;
using System.Windows.Forms;
using Torvoza.Core;

namespace Torvoza.Kingshop.UnknownPuReceipt
{
    static class Program
    {
        /// <summary>
        /// KingShop.exe 三无商品收退货单号 用户编号
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            GlobalObject.UserID = args[1];
            frmSelectLogistics frm = new frmSelectLogistics();
            frm.UnknownPuReceiptID = args[0];
            frm.ShowDialog();
        }
    }
}
