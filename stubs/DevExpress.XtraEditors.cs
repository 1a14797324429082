// Stand-in for the DevExpress.XtraEditors editor controls and message box, over plain Windows
// Forms: only the members the program's forms call.
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors.Controls;

namespace DevExpress.XtraEditors
{
    public class SimpleButton : Button
    {
    }

    public class TextEdit : TextBox
    {
    }

    /// <summary>
    /// A drop-down list whose selected value is EditValue; with nothing selected it is the null
    /// (null or DBNull) it was last set to.
    /// </summary>
    public class LookUpEdit : ComboBox
    {
        public LookUpEdit()
        {
            DropDownStyle = ComboBoxStyle.DropDownList;
            Properties = new RepositoryItemLookUpEdit(this);
        }

        public RepositoryItemLookUpEdit Properties { get; private set; }

        public bool EnterMoveNextControl { get; set; }

        private object _NullValue;

        public object EditValue
        {
            get { return SelectedIndex < 0 ? _NullValue : SelectedValue; }
            set
            {
                if (value == null || value == System.DBNull.Value)
                {
                    _NullValue = value;
                    SelectedIndex = -1;
                }
                else
                {
                    SelectedValue = value;
                }
            }
        }
    }

    public class RepositoryItemLookUpEdit : ISupportInitialize
    {
        private readonly LookUpEdit _Owner;

        public RepositoryItemLookUpEdit(LookUpEdit owner)
        {
            _Owner = owner;
            Buttons = new EditorButtonCollection();
        }

        public object DataSource
        {
            get { return _Owner.DataSource; }
            set { _Owner.DataSource = value; }
        }

        public string DisplayMember
        {
            get { return _Owner.DisplayMember; }
            set { _Owner.DisplayMember = value; }
        }

        public string ValueMember
        {
            get { return _Owner.ValueMember; }
            set { _Owner.ValueMember = value; }
        }

        /// <summary>
        /// NullText is only stored here, and the combo box stays blank when nothing is selected.
        /// DevExpress instead shows NullText in an empty LookUpEdit.
        /// </summary>
        public string NullText { get; set; }

        public bool ShowHeader { get; set; }

        public Size PopupFormMinSize { get; set; }

        public EditorButtonCollection Buttons { get; private set; }

        public void BeginInit()
        {
        }

        public void EndInit()
        {
        }
    }

    public static class XtraMessageBox
    {
        /// <summary>
        /// This stub shows the standard Windows Forms MessageBox, not the skinned dialog of
        /// DevExpress.
        /// </summary>
        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}

namespace DevExpress.XtraEditors.Controls
{
    public enum ButtonPredefines
    {
        Combo
    }

    public class EditorButton
    {
        public EditorButton(ButtonPredefines kind)
        {
        }
    }

    public class EditorButtonCollection : System.Collections.Generic.List<EditorButton>
    {
    }
}
