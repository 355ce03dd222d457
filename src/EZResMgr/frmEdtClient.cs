/*
 * A modal dialog that loads one client's name and VAT-exemption flag from Clients by item and
 * client id. On OK it either inserts the client under the next free id or updates it in place. The
 * constructor fills the controls from the row when one exists. btOK_Click checks the name, writes
 * the client, and only then sets DialogResult, which closes the dialog. After an OK result,
 * callers read iClientId to learn the id, including a newly assigned one.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// Edits a client (Clients): name and VAT exemption; a client id 0 makes a new client. OK saves,
    /// and iClientId is then the client's id.
    /// </summary>
    public class frmEdtClient : Form
    {
        private short _iItemId;
        private CMdb _mdb;
        private TextBox tbsFullName;
        private CheckBox chkNoVat;

        public int iClientId { get; private set; }

        public frmEdtClient(short a_iItemId, int a_iClientId, CInfoToken a_Token, CMdb a_mdb)
        {
            _iItemId = a_iItemId;
            iClientId = a_iClientId;
            _mdb = a_mdb;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MinimizeBox = MaximizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = a_mdb.Translate("Client", a_Token.eLang);
            if (a_Token.eLang == eLang_t.Hebrew)
                RightToLeft = RightToLeft.Yes;
            ClientSize = new Size(340, 110);
            tbsFullName = new TextBox { Name = "tbsFullName", Location = new Point(10, 10), Size = new Size(320, 20) };
            chkNoVat = new CheckBox { Name = "chkNoVat", Text = a_mdb.Translate("NoVat", a_Token.eLang), Location = new Point(10, 40), AutoSize = true };
            // btOK has no DialogResult of its own, so the dialog stays open until btOK_Click sets
            // one after saving.
            Button btOK = new Button { Name = "btOK", Text = a_mdb.Translate("OK", a_Token.eLang), Location = new Point(10, 75) };
            Button btCancel = new Button { Name = "btCancel", Text = a_mdb.Translate("Cancel", a_Token.eLang), DialogResult = DialogResult.Cancel, Location = new Point(95, 75) };
            btOK.Click += new EventHandler(btOK_Click);
            Controls.AddRange(new Control[] { tbsFullName, chkNoVat, btOK, btCancel });
            AcceptButton = btOK;
            CancelButton = btCancel;

            System.Data.DataTable dt = a_mdb.ds("SELECT sFullName, bNoVat FROM Clients WHERE iItemId = @p0 AND iClientId = @p1", (int)a_iItemId, a_iClientId).Tables[0];
            // With no matching row, for example a new client with id 0, the box and check stay
            // empty.
            if (dt.Rows.Count > 0)
            {
                tbsFullName.Text = dt.Rows[0]["sFullName"].ToString();
                // A NULL bNoVat leaves the box unchecked instead of reaching Convert.ToBoolean.
                chkNoVat.Checked = dt.Rows[0]["bNoVat"] != DBNull.Value && Convert.ToBoolean(dt.Rows[0]["bNoVat"]);
            }
        }

        /// <summary>
        /// Saves the client (a new one gets the next id of the item); a client needs a name.
        /// </summary>
        private void btOK_Click(object sender, EventArgs e)
        {
            // A blank or whitespace-only name keeps the dialog open with nothing saved.
            if (tbsFullName.Text.Trim().Length == 0)
                return;
            if (iClientId == 0)
            {
                // The new id is the item's highest client id plus one. For example, ids 1, 2 and 5
                // give 6, and an item with no clients gets 1.
                iClientId = Convert.ToInt32(_mdb.Scalar("SELECT ifnull(max(iClientId), 0) + 1 FROM Clients WHERE iItemId = @p0", (int)_iItemId));
                _mdb.Execute("INSERT INTO Clients (iItemId, iClientId, sFullName, bNoVat) VALUES (@p0, @p1, @p2, @p3)",
                    (int)_iItemId, iClientId, tbsFullName.Text.Trim(), chkNoVat.Checked);
            }
            else
                _mdb.Execute("UPDATE Clients SET sFullName = @p2, bNoVat = @p3 WHERE iItemId = @p0 AND iClientId = @p1",
                    (int)_iItemId, iClientId, tbsFullName.Text.Trim(), chkNoVat.Checked);
            // Set only after the write succeeds, so a failing Execute leaves the dialog open.
            DialogResult = DialogResult.OK;
        }
    }
}
