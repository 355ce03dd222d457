/*
 * Asks for one text value in a small dialog opened at the given screen point. The caller may set
 * sInput_0 and Dir before showing it, and reads sInput_0 once ShowDialog answers OK. Enter presses
 * OK and Escape presses Cancel, and both close the form through their DialogResult.
 */
using System.Drawing;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// Asks for one value: a caption, a text box and OK / Cancel, opened at a point of the screen.
    /// </summary>
    public class SimpleInput : Form
    {
        private Label lblCaption;
        private TextBox tbInput_0;

        public SimpleInput(CInfoToken a_Token, CMdb a_mdb, string sCaption, int iLeft, int iTop)
        {
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(iLeft, iTop);
            ClientSize = new Size(260, 80);
            lblCaption = new Label { Text = sCaption, Location = new Point(10, 10), AutoSize = true };
            tbInput_0 = new TextBox { Name = "tbInput_0", Location = new Point(10, 30), Width = 110 };
            // Both captions come from the database's translation for the session's language.
            Button btOK = new Button { Name = "btOK", Text = a_mdb.Translate("OK", a_Token.eLang), DialogResult = DialogResult.OK, Location = new Point(130, 28) };
            Button btCancel = new Button { Name = "btCancel", Text = a_mdb.Translate("Cancel", a_Token.eLang), DialogResult = DialogResult.Cancel, Location = new Point(130, 52) };
            Controls.AddRange(new Control[] { lblCaption, tbInput_0, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
        }

        /// <summary>
        /// eRight lays the dialog out right to left.
        /// </summary>
        public eDir_t Dir
        {
            // Only RightToLeft.Yes reads as eRight; No or Inherit both read as LeftToRight.
            get { return RightToLeft == RightToLeft.Yes ? eDir_t.eRight : eDir_t.LeftToRight; }
            set
            {
                // Any value other than eRight sets left to right. RightToLeftLayout is set as well
                // so the form mirrors its controls' positions, not just their text.
                RightToLeft = value == eDir_t.eRight ? RightToLeft.Yes : RightToLeft.No;
                RightToLeftLayout = value == eDir_t.eRight;
            }
        }

        public string sInput_0
        {
            get { return tbInput_0.Text; }
            set { tbInput_0.Text = value; }
        }
    }
}
