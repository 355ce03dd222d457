using System;
using System.Drawing;
using System.Windows.Forms;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// A date picker shown at a screen position: picking a date (or OK) answers OK with it in dt.
    /// </summary>
    public class frmCalendar1 : Form
    {
        private MonthCalendar _Calendar;

        public frmCalendar1(CInfoToken a_Token, CMdb a_mdb, int iX, int iY)
        {
            _Calendar = new MonthCalendar { MaxSelectionCount = 1, Location = new Point(0, 0) };
            _Calendar.DateSelected += (s, e) => DialogResult = DialogResult.OK;
            Button btOK = new Button { Text = a_mdb.Translate("OK", a_Token.eLang), DialogResult = DialogResult.OK };
            Button btCancel = new Button { Text = a_mdb.Translate("Cancel", a_Token.eLang), DialogResult = DialogResult.Cancel };
            btOK.Location = new Point(0, _Calendar.Height + 4);
            btCancel.Location = new Point(btOK.Width + 4, _Calendar.Height + 4);
            Controls.AddRange(new Control[] { _Calendar, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(iX, iY);
            ClientSize = new Size(Math.Max(_Calendar.Width, btCancel.Right), btOK.Bottom + 4);
        }

        /// <summary>The date shown and, after OK, the date picked.</summary>
        public DateTime dt
        {
            get { return _Calendar.SelectionStart.Date; }
            set { _Calendar.SetDate(value < _Calendar.MinDate ? _Calendar.MinDate : value); }
        }

        /// <summary>The earliest date that can be picked.</summary>
        public DateTime MinDt
        {
            get { return _Calendar.MinDate; }
            set { _Calendar.MinDate = value.Date; }
        }
    }
}
