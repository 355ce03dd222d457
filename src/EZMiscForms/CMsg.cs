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

        private CMsg(CInfoToken a_Token, string sText)
        {
            Text = "";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = MaximizeBox = false;
            ClientSize = new Size(360, 130);
            if (a_Token != null && a_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            lblText = new Label { Text = sText, Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
            pnlButtons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            Controls.Add(lblText);
            Controls.Add(pnlButtons);
        }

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
                        dlg.AcceptButton = dlg.AddButton(dic != null ? dic.Translate("Yes") : "Yes", DialogResult.OK);
                        dlg.AddButton(dic != null ? dic.Translate("No") : "No", DialogResult.No);
                        if (eButtons == MessageBoxButtons.YesNoCancel)
                            dlg.CancelButton = dlg.AddButton(dic != null ? dic.Translate("Cancel") : "Cancel", DialogResult.Cancel);
                        break;
                    case MessageBoxButtons.OKCancel:
                        dlg.AcceptButton = dlg.AddButton("OK", DialogResult.OK);
                        dlg.CancelButton = dlg.AddButton(dic != null ? dic.Translate("Cancel") : "Cancel", DialogResult.Cancel);
                        break;
                    default:
                        dlg.AcceptButton = dlg.AddButton("OK", DialogResult.OK);
                        break;
                }
                return dlg.ShowDialog();
            }
        }
    }
}
