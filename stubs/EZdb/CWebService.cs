// Stand-in for the central web service (EZdb.CWebService). The server behind it can't be had,
// so each call applies the same change to the installation's own database.
using System;
using EZMisc;

namespace EZdb
{
    public partial class CWebService
    {
        internal CMdb mdb { get; private set; }

        public CWebService(CInfoToken a_Token)
        {
            mdb = a_Token.mdb;
        }

        /// <summary>The installation's own database stands for the server, so it is always reached.</summary>
        public bool IsOnLine { get { return true; } }

        public bool LoopConnect()
        {
            return true;
        }

        /// <summary>
        /// Marks a document printed.
        /// </summary>
        public bool InvoiceSetPrint(short iInvoiceItemId, int iInvoiceInternalKey)
        {
            return mdb.Execute("UPDATE InvoiceHeader SET bPrint = 1 WHERE iItemId = @p0 AND iInvoiceInternalKey = @p1", (int)iInvoiceItemId, iInvoiceInternalKey) > 0;
        }

        /// <summary>
        /// Writes an order's exchange rate of a currency.
        /// </summary>
        public bool UpdReservation_cExchangeRate(int iItemId, int iOrderId, short iCurrency, decimal cExchangeRate)
        {
            mdb.UpdateOrder_ExchangeRate(iItemId, iOrderId, iCurrency, cExchangeRate);
            return true;
        }

        /// <summary>
        /// Writes a parameter of a business item.
        /// </summary>
        public bool InsUpdItemParam(short iItemId, string sName, string sValue)
        {
            mdb.SetParam(iItemId, sName, sValue);
            return true;
        }

        /// <summary>
        /// Deletes (bDelete: the line and its children) or inserts/updates an expense line of
        /// tblExpenses; answers the line id (a new line gets the item's next id), 0 when nothing was done.
        /// </summary>
        public int InsUpdExpense(bool bDelete, short iItemId, short iHPIndex, int iLineId, int iSubItemId, int iRoomId, int iParentLineId,
            bool bHasChilds, int iExpenseId, DateTime dtCreated, DateTime dtValue, decimal cInputAmount, decimal cAmountNoVat, decimal cVat, decimal cAmount)
        {
            if (bDelete)
                return mdb.Execute("DELETE FROM tblExpenses WHERE iItemId = @p0 AND (iLineId = @p1 OR iParentLineId = @p1)", iItemId, iLineId) > 0 ? iLineId : 0;
            if (iLineId <= 0)
                iLineId = Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iLineId), 0) + 1 FROM tblExpenses WHERE iItemId = @p0", (int)iItemId));
            mdb.Execute("INSERT OR REPLACE INTO tblExpenses (iItemId, iHPIndex, iLineId, iSubItemId, iRoomId, iParentLineId, iExpenseId, dtCreated, dtValue," +
                " cInputAmount, cAmountNoVat, cVat, cAmount, bHasChilds, dtRepl) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13, @p14)",
                iItemId, iHPIndex, iLineId, iSubItemId, iRoomId, iParentLineId, iExpenseId, dtCreated.ToString("yyyy-MM-dd"), dtValue.ToString("yyyy-MM-dd"),
                cInputAmount, cAmountNoVat, cVat, cAmount, bHasChilds, DateTime.Now);
            return iLineId;
        }
    }
}
