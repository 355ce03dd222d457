/*
 * Shows the active lines of one order in a read-only list. Two static helpers work on the order's
 * stored cards: QueryCreditCards reads them from OrderCreditCards in index order, and
 * RelocateCreditCard appends a card text there unless the same text is already present. The
 * constructor queries and fills the list before it sets the title, layout direction and size, so
 * the form is complete when shown.
 */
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
            // Only lines with iLineStatus 1 are listed. The LEFT JOIN keeps a line whose sub-item
            // is missing, showing an empty name.
            DataTable dt = a_mdb.ds("SELECT R.iLineId, SI.sName AS sSubItemName, R.dtStart, R.dtEnd FROM Reservations R" +
                " LEFT JOIN SubItems SI ON SI.iSubItemId = R.iSubItemId" +
                " WHERE R.iItemId = @p0 AND R.iLineType = @p1 AND R.iOrderId = @p2 AND R.iLineStatus = 1 ORDER BY R.iLineId",
                iItemId, (int)eLineType, iOrderId).Tables[0];
            ListView lvLines = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true, Name = "lvLines" };
            // Column headers are the query's column names passed through Translate, so the column
            // order of the SELECT must match the four values added for each row below.
            foreach (DataColumn dc in dt.Columns)
                lvLines.Columns.Add(a_mdb.Translate(dc.ColumnName, a_Token.eLang), 110);
            // Convert.ToDateTime throws on a NULL start or end date, so such a row stops the form
            // from being built.
            foreach (DataRow dr in dt.Rows)
                lvLines.Items.Add(new ListViewItem(new string[] { dr["iLineId"].ToString(), dr["sSubItemName"].ToString(),
                    Convert.ToDateTime(dr["dtStart"]).ToShortDateString(), Convert.ToDateTime(dr["dtEnd"]).ToShortDateString() }));
            Controls.Add(lvLines);
            Text = a_mdb.Translate("Order", a_Token.eLang) + " " + iOrderId;
            RightToLeft = a_Token.eLang == eLang_t.Hebrew ? RightToLeft.Yes : RightToLeft.No;
            // The whole form is mirrored only when RightToLeft is Yes, which is the Hebrew case.
            RightToLeftLayout = RightToLeft == RightToLeft.Yes;
            StartPosition = FormStartPosition.CenterParent;
            Width = 480;
            Height = 240;
        }
        /// <summary>
        /// The cards kept with the order's line (OrderCreditCards), the inactive ones too when bIncludeInactive.
        /// </summary>
        public static CreditCards QueryCreditCards(CMdb a_mdb, int iLicenseType, int iItemId, int iOrderId, int iLineType, bool bIncludeInactive)
        {
            // The card list is told whether the license value has the eLicenseType_ResCalc bit
            // set.
            CreditCards Cards = new CreditCards((iLicenseType & (int)eLicenseType_t.eLicenseType_ResCalc) > 0);
            // When bIncludeInactive binds as 1, the bActive filter is skipped; false keeps only
            // the active cards.
            DataTable dt = a_mdb.ds("SELECT sCard, bActive FROM OrderCreditCards WHERE iItemId = @p0 AND iOrderId = @p1 AND iLineType = @p2" +
                " AND (@p3 = 1 OR bActive = 1) ORDER BY iCardIndex", iItemId, iOrderId, iLineType, bIncludeInactive).Tables[0];
            foreach (DataRow dr in dt.Rows)
            {
                CCard Card = new CCard();
                Card.FromString(dr["sCard"].ToString());
                // The row's bActive is applied after FromString has parsed the card text.
                Card.bActive = Convert.ToBoolean(dr["bActive"]);
                Cards.Add(Card);
            }
            return Cards;
        }

        /// <summary>
        /// Moves the reservation's own card (sCCard, the card's text) into the order's card list,
        /// unless it is there already.
        /// </summary>
        public static void RelocateCreditCard(CInfoToken a_Token, CMdb a_mdb, CWebService a_Service, string sCCard, int iOrderId, short iItemId, eOrderLineType_t eLineType)
        {
            // The order line type is mapped through CtblJoinLine.LineToJoin before it is used as
            // OrderCreditCards.iLineType.
            int iLineType = CtblJoinLine.LineToJoin(eLineType);
            // If the identical card text is already stored for this item, order and line type, the
            // call returns without writing, so repeated calls add no duplicates.
            if (Convert.ToInt32(a_mdb.Scalar("SELECT count(*) FROM OrderCreditCards WHERE iItemId = @p0 AND iOrderId = @p1 AND iLineType = @p2 AND sCard = @p3",
                (int)iItemId, iOrderId, iLineType, sCCard)) > 0)
                return;
            // The new card is active and indexed one past the highest index of the order's line
            // type; for example, indexes 1 and 2 give 3, and none gives 1. The INSERT ... SELECT
            // computes the index in the same statement as the insert.
            a_mdb.Execute("INSERT INTO OrderCreditCards (iItemId, iOrderId, iLineType, iCardIndex, sCard, bActive)" +
                " SELECT @p0, @p1, @p2, ifnull(max(iCardIndex), 0) + 1, @p3, 1 FROM OrderCreditCards WHERE iItemId = @p0 AND iOrderId = @p1 AND iLineType = @p2",
                (int)iItemId, iOrderId, iLineType, sCCard);
        }
    }
}
