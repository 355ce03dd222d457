/*
 * A fixed, modal dialog that shows a remark in a multi-line box, with its caption and button
 * captions looked up in the database dictionary for the token's language. OK and Cancel close the
 * dialog through their DialogResult, and the caller then reads the edited text from sRemark.
 */
using System.Drawing;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZResMgr.Forms
{
    /// <summary>
    /// Edits the remark of a record: a text box with OK / Cancel. The caller keeps the text.
    /// </summary>
    public class Remark : Form
    {
        private TextBox tbRemark;

        public Remark(CInfoToken a_Token, CMdb a_mdb, short a_iItemId, etblTextRefType_t a_eRefType, string a_sRemark)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = a_mdb.Translate("Remark", a_Token.eLang);
            if (a_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            ClientSize = new Size(340, 170);
            tbRemark = new TextBox { Name = "tbRemark", Multiline = true, Text = a_sRemark, Location = new Point(10, 10), Size = new Size(320, 115) };
            // Because a DialogResult is set on OK, clicking it closes the modal dialog at once,
            // with no check of the text.
            Button btOK = new Button { Name = "btOK", Text = a_mdb.Translate("OK", a_Token.eLang), DialogResult = DialogResult.OK, Location = new Point(10, 135) };
            Button btCancel = new Button { Name = "btCancel", Text = a_mdb.Translate("Cancel", a_Token.eLang), DialogResult = DialogResult.Cancel, Location = new Point(95, 135) };
            Controls.AddRange(new Control[] { tbRemark, btOK, btCancel });
            // Escape presses Cancel.
            CancelButton = btCancel;
        }

        public string sRemark
        {
            // This is read live from the box, so it holds the edited text after ShowDialog returns
            // OK. After Cancel it still holds whatever was typed.
            get { return tbRemark.Text; }
        }
    }
}
