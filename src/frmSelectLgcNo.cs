/*
 * Records a waybill number that was printed beforehand. The number typed or scanned into the box
 * is written into the receipt's print data and saved together with the print record. Pressing
 * Enter in the box and clicking OK both run SaveLgcNo. The dialog closes with OK only after
 * ModifyPrintInfo reports success, so after an empty number or a failed save it stays open for
 * another try. UnknownPuReceiptID must be set before saving.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Torvoza.Core;
using Torvoza.KingShop.Common;
using Torvoza.Kingshop.Agent;

namespace Torvoza.Kingshop.UnknownPuReceipt
{
    /// <summary>
    /// 扫描打印：扫描(或录入)预先打印的面单的快递单号，和单据的快递公司一起保存到三无商品收退货单
    /// </summary>
    public class frmSelectLgcNo : Torvoza.Controls.Form
    {
        public string UnknownPuReceiptID { get; set; }

        public frmSelectLgcNo()
        {
            InitializeComponent();
        }

        #region 按钮事件
        private void txtLgcNo_KeyDown(object sender, KeyEventArgs e)
        {
            // 扫描枪以回车结束
            if (e.KeyCode == Keys.Enter)
            {
                SaveLgcNo();
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            SaveLgcNo();
        }
        #endregion

        private void SaveLgcNo()
        {
            string lgcNo = this.txtLgcNo.Text.Trim();
            if (string.IsNullOrEmpty(lgcNo))
            {
                BusinessCommon.ShowMessage("请扫描快递单号", "");
                txtLgcNo.Focus();
                return;
            }
            // 快递公司为调用方刚保存的
            DataSet ds = KS2_UnknownPuReceipt.GetExpreePrintData(this.UnknownPuReceiptID, GlobalObject.UserID).Result;
            // Every row of the print table gets the number under its caption column 快递单. The set
            // then goes through frmSelectLogistics.GetPrintExpressInfo, whose result must hold the
            // KS2_UpdatePrint table that ModifyPrintInfo reads.
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                dr["快递单"] = lgcNo;
            }
            string rs = KS2_UnknownPuReceipt.ModifyPrintInfo(frmSelectLogistics.GetPrintExpressInfo(ds), GlobalObject.UserID).Result;
            if (!string.IsNullOrEmpty(rs))
            {
                BusinessCommon.ShowMessage(rs, "");
                return;
            }
            // Setting DialogResult closes the modal dialog and tells the caller that the number
            // was saved.
            this.DialogResult = DialogResult.OK;
        }

        #region Windows Form Designer generated code

        private IContainer components = null;
        private TextEdit txtLgcNo;
        private Label label1;
        private SimpleButton btnOK;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.txtLgcNo = new TextEdit();
            this.label1 = new Label();
            this.btnOK = new SimpleButton();
            this.SuspendLayout();
            // 
            // txtLgcNo
            // 
            this.txtLgcNo.Location = new Point(91, 21);
            this.txtLgcNo.Name = "txtLgcNo";
            this.txtLgcNo.Size = new Size(184, 20);
            this.txtLgcNo.TabIndex = 1;
            this.txtLgcNo.KeyDown += new KeyEventHandler(this.txtLgcNo_KeyDown);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(30, 24);
            this.label1.Name = "label1";
            this.label1.Size = new Size(55, 14);
            this.label1.TabIndex = 0;
            this.label1.Text = "快递单号";
            // 
            // btnOK
            // 
            this.btnOK.Location = new Point(164, 56);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(111, 23);
            this.btnOK.TabIndex = 2;
            this.btnOK.Text = "确定";
            this.btnOK.Click += new EventHandler(this.btnOK_Click);
            // 
            // frmSelectLgcNo
            // 
            this.AutoScaleDimensions = new SizeF(7F, 14F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(307, 95);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.txtLgcNo);
            this.Controls.Add(this.label1);
            this.Name = "frmSelectLgcNo";
            this.Text = "扫描快递单号";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
