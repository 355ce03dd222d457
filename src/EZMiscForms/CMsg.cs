/*
 * Builds a modal message box entirely in code. The constructor lays out a centred text label above
 * a bottom strip of buttons. Show adds buttons for the MessageBoxButtons choice and returns the
 * ShowDialog result. Its captions are translated through the token's dictionary when there is a
 * token, and are used in English when there is none. ShowOptions and ShowOptions3 reuse the same
 * form: they hide the label, stack full-width buttons from the top, and map the clicked button's
 * DialogResult to 1, 2, 3 or 0.
 */
using System.Drawing;
using System.Windows.Forms;
using EZCommon;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// The program's message box. Its affirmative button (OK or Yes) answers DialogResult.OK,
    /// the others No and Cancel.
    /// </summary>
    public class CMsg : Form
    {
        private Label lblText;
        private FlowLayoutPanel pnlButtons;

        /// <summary>
        /// Private, so only the static Show methods create the form, and each one disposes it
        /// through using.
        /// </summary>
        private CMsg(CInfoToken a_Token, string sText)
        {
            Text = "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 130);
            // The token may be null, because the static methods pass it on unchecked, so only a
            // Hebrew session lays the box out right to left.
            if (a_Token != null && a_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            // The label is added before the bottom-docked panel, so it stays at the front of the
            // z-order. WinForms docks from the back, so the panel takes its 40-pixel strip first
            // and the label fills what is left.
            lblText = new Label { Text = sText, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            // Buttons flow from the right edge, so the first one added sits rightmost: Yes, then
            // No, then Cancel.
            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            Controls.Add(lblText);
            Controls.Add(pnlButtons);
        }

        /// <summary>
        /// Setting the button's DialogResult makes a click close the modal form with that result.
        /// The button is returned so the caller can make it the Accept or Cancel button.
        /// </summary>
        private Button AddButton(string sText, DialogResult eResult)
        {
            Button bt = new Button { Text = sText, DialogResult = eResult, Name = "bt" + sText };
            pnlButtons.Controls.Add(bt);
            return bt;
        }

        public static DialogResult Show(CInfoToken a_Token, string sText, MessageBoxButtons eButtons, MessageBoxIcon eIcon)
        {
            using (CMsg dlg = new CMsg(a_Token, sText))
            {
                BCDictionary dic = a_Token?.Dictionary;
                switch (eButtons)
                {
                    case MessageBoxButtons.YesNo:
                    case MessageBoxButtons.YesNoCancel:
                        // Yes answers DialogResult.OK rather than Yes, so callers test for OK in
                        // every case, and Enter picks it.
                        dlg.AcceptButton = dlg.AddButton(dic != null ? dic.Translate("Yes") : "Yes", DialogResult.OK);
                        dlg.AddButton(dic != null ? dic.Translate("No") : "No", DialogResult.No);
                        // Only YesNoCancel gets a Cancel button. With YesNo, closing from the
                        // title bar still answers Cancel.
                        if (eButtons == MessageBoxButtons.YesNoCancel)
                            dlg.CancelButton = dlg.AddButton(dic != null ? dic.Translate("Cancel") : "Cancel", DialogResult.Cancel);
                        break;
                    case MessageBoxButtons.OKCancel:
                        dlg.AcceptButton = dlg.AddButton("OK", DialogResult.OK);
                        dlg.CancelButton = dlg.AddButton(dic != null ? dic.Translate("Cancel") : "Cancel", DialogResult.Cancel);
                        break;
                    // Any other choice, such as RetryCancel or AbortRetryIgnore, gets a single OK
                    // button.
                    default:
                        dlg.AcceptButton = dlg.AddButton("OK", DialogResult.OK);
                        break;
                }
                return dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Offers two options; answers 1 for the first (its button answers DialogResult.OK),
        /// 2 for the second (DialogResult.No), 0 when the dialog is cancelled or closed.
        /// </summary>
        public static int ShowOptions(IWin32Window owner, CInfoToken a_Token, string sOption1, string sOption2)
        {
            // The text stays empty because the label is hidden below.
            using (CMsg dlg = new CMsg(a_Token, ""))
            {
                BCDictionary dic = a_Token?.Dictionary;
                dlg.lblText.Visible = false;
                // The panel takes the whole client area and stacks the buttons from the top:
                // option one, option two, then Cancel.
                dlg.pnlButtons.Dock = DockStyle.Fill;
                dlg.pnlButtons.FlowDirection = FlowDirection.TopDown;
                dlg.AcceptButton = dlg.AddButton(sOption1, DialogResult.OK);
                dlg.AddButton(sOption2, DialogResult.No);
                dlg.CancelButton = dlg.AddButton(dic != null ? dic.Translate("Cancel") : "Cancel", DialogResult.Cancel);
                // Each button is widened to 340 of the form's 360 pixels.
                foreach (Control bt in dlg.pnlButtons.Controls)
                    bt.Width = 340;
                // Cancel, Escape and the title-bar close all fall to the default case and answer
                // 0.
                switch (dlg.ShowDialog(owner))
                {
                    case DialogResult.OK:
                        return 1;
                    case DialogResult.No:
                        return 2;
                    default:
                        return 0;
                }
            }
        }
        /// <summary>
        /// Offers three options; answers 1, 2 or 3 for the one picked, 0 when the dialog is cancelled or closed.
        /// </summary>
        public static int ShowOptions3(IWin32Window owner, CInfoToken a_Token, string sOption1, string sOption2, string sOption3)
        {
            using (CMsg dlg = new CMsg(a_Token, ""))
            {
                BCDictionary dic = a_Token?.Dictionary;
                dlg.lblText.Visible = false;
                dlg.pnlButtons.Dock = DockStyle.Fill;
                dlg.pnlButtons.FlowDirection = FlowDirection.TopDown;
                // The form is made 40 pixels taller than the default 130 to fit the fourth button.
                dlg.ClientSize = new Size(360, 170);
                dlg.AcceptButton = dlg.AddButton(sOption1, DialogResult.OK);
                dlg.AddButton(sOption2, DialogResult.No);
                // Retry only serves as a result distinct from the other buttons, so the third
                // option can be told apart.
                dlg.AddButton(sOption3, DialogResult.Retry);
                dlg.CancelButton = dlg.AddButton(dic != null ? dic.Translate("Cancel") : "Cancel", DialogResult.Cancel);
                foreach (Control bt in dlg.pnlButtons.Controls)
                    bt.Width = 340;
                switch (dlg.ShowDialog(owner))
                {
                    case DialogResult.OK:
                        return 1;
                    case DialogResult.No:
                        return 2;
                    case DialogResult.Retry:
                        return 3;
                    default:
                        return 0;
                }
            }
        }
    }
}
