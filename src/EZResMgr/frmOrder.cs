using EZBrain.CreditCard;
using System;
using System.Data;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// The order (reservation) viewer: the order's current lines with their rooms and dates.
    /// </summary>
    public class frmOrder : Form
    {
        public frmOrder(short iItemId, eOrderLineType_t eLineType, int iOrderId, CInfoToken a_Token, CMdb a_mdb)
        {
            DataTable dt = a_mdb.ds("SELECT R.iLineId, SI.sName AS sSubItemName, R.dtStart, R.dtEnd FROM Reservations R" +
                " LEFT JOIN SubItems SI ON SI.iSubItemId = R.iSubItemId" +
                " WHERE R.iItemId = @p0 AND R.iLineType = @p1 AND R.iOrderId = @p2 AND R.iLineStatus = 1 ORDER BY R.iLineId",
                iItemId, (int)eLineType, iOrderId).Tables[0];
            ListView lvLines = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true, Name = "lvLines" };
            foreach (DataColumn dc in dt.Columns)
                lvLines.Columns.Add(a_mdb.Translate(dc.ColumnName, a_Token.eLang), 110);
            foreach (DataRow dr in dt.Rows)
                lvLines.Items.Add(new ListViewItem(new string[] { dr["iLineId"].ToString(), dr["sSubItemName"].ToString(),
                    Convert.ToDateTime(dr["dtStart"]).ToShortDateString(), Convert.ToDateTime(dr["dtEnd"]).ToShortDateString() }));
            Controls.Add(lvLines);
            Text = a_mdb.Translate("Order", a_Token.eLang) + " " + iOrderId;
            RightToLeft = a_Token.eLang == eLang_t.Hebrew ? RightToLeft.Yes : RightToLeft.No;
            RightToLeftLayout = RightToLeft == RightToLeft.Yes;
            StartPosition = FormStartPosition.CenterParent;
            Width = 480;
            Height = 240;
        }
        public static CreditCards QueryCreditCards(CMdb p0, int p1, int p2, int p3, int p4, bool p5)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public static void RelocateCreditCard(CInfoToken p0, CMdb p1, CWebService p2, string p3, int p4, short p5, eOrderLineType_t p6)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
