using System.Drawing;
using System.Windows.Forms;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// A small "loading" window shown at a point of the screen while a list is filled.
    /// </summary>
    public class Loading : Form
    {
        public Loading(CInfoToken a_Token, CMdb a_mdb, int iLeft, int iTop)
        {
            FormBorderStyle = FormBorderStyle.None;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Location = new Point(iLeft, iTop);
            ClientSize = new Size(120, 30);
            Controls.Add(new Label { Text = a_mdb.Translate("Loading", a_Token.eLang) + "...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
