/*
 * Shows a month calendar near a screen point for picking one date. The caller may set dt and MinDt
 * before showing the form; Load applies them, since they are only public properties until then.
 * Clicking a day or pressing OK copies the selection into dt and closes with OK. Cancel leaves dt
 * as it was, which is the current time when the caller set nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// The date picker: a month calendar opened at a screen point. A click on a day, or OK,
    /// sets dt and answers OK; days before MinDt can't be picked.
    /// </summary>
    public class frmCalendar1 : Form
    {
        private MonthCalendar calMain;
        private Button btOK;
        private Button btCancel;

        public DateTime dt { get; set; }
        public DateTime MinDt { get; set; }

        public frmCalendar1(CInfoToken a_Token, CMdb a_mdb, int iX, int iY)
        {
            dt = DateTime.Now;
            // The default lower bound is the picker's smallest date, so no real day is excluded.
            MinDt = DateTimePicker.MinimumDateTime;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(iX, iY);
            ShowInTaskbar = false;
            if (a_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            calMain = new MonthCalendar { Name = "calMain", MaxSelectionCount = 1, Location = new Point(5, 5) };
            // Clicking a day closes the dialog at once, without pressing OK.
            calMain.DateSelected += (s, e) => Pick();
            btOK = new Button { Name = "btOK", Text = a_Token.Dictionary.Translate("OK"), DialogResult = DialogResult.OK };
            // OK also copies the selection, so dt holds the shown date even when no day was
            // clicked.
            btOK.Click += (s, e) => Pick();
            btCancel = new Button { Name = "btCancel", Text = a_Token.Dictionary.Translate("Cancel"), DialogResult = DialogResult.Cancel };
            FlowLayoutPanel pnl = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 32 };
            pnl.Controls.Add(btOK);
            pnl.Controls.Add(btCancel);
            Controls.Add(calMain);
            Controls.Add(pnl);
            AcceptButton = btOK;
            CancelButton = btCancel;
            // The form is sized from the calendar's own size, with 10 pixels of margin plus the
            // 32-pixel button strip.
            ClientSize = new Size(calMain.Width + 10, calMain.Height + 42);
            Load += frmCalendar1_Load;
        }

        private void frmCalendar1_Load(object sender, EventArgs e)
        {
            // MinDate is set before SetDate so an earlier dt is moved up. For example, dt on the
            // 1st with MinDt on the 5th shows the 5th.
            calMain.MinDate = MinDt.Date;
            calMain.SetDate(dt < MinDt ? MinDt.Date : dt.Date);
        }

        private void Pick()
        {
            dt = calMain.SelectionStart;
            DialogResult = DialogResult.OK;
        }
    }
}
