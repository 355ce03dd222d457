using System;
using EZdb;

namespace EZCommon
{
    /// <summary>
    /// Links of documents of the invoice item (InvoiceJoin): a receipt or credit invoice
    /// (iInvInternalKey) joined to the invoice it pays or credits (iBaseInvInternalKey).
    /// </summary>
    public class BCInvoiceJoin
    {
        protected CMdb _mdb;

        /// <summary>
        /// Joins the whole document to the base document.
        /// </summary>
        public bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey)
        {
            return InsLine(iItemId, iBaseInvInternalKey, iInvInternalKey, null);
        }

        /// <summary>
        /// Joins part of the document (cAmount) to the base document.
        /// </summary>
        public bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey, decimal cAmount)
        {
            return InsLine(iItemId, iBaseInvInternalKey, iInvInternalKey, (decimal?)cAmount);
        }

        private bool InsLine(short iItemId, int iBaseInvInternalKey, int iInvInternalKey, decimal? cAmount)
        {
            try
            {
                return _mdb.Execute("INSERT INTO InvoiceJoin (iItemId, iLineId, iBaseInvInternalKey, iInvInternalKey, cAmount, iLineStatus, dtCreated) " +
                    "SELECT @p0, ifnull(max(iLineId), 0) + 1, @p1, @p2, @p3, 1, @p4 FROM InvoiceJoin WHERE iItemId = @p0",
                    iItemId, iBaseInvInternalKey, iInvInternalKey, cAmount, DateTime.Now) == 1;
            }
            catch (Exception e)
            {
                CLogger.LogErr("BCInvoiceJoin.InsLine", e);
                return false;
            }
        }

        /// <summary>
        /// A cancelled document's links, as base or as joined document, are no longer active.
        /// </summary>
        public bool UpdAfterInvoiceCanceled(short iItemId, int iInvoiceInternalKey)
        {
            try
            {
                _mdb.Execute("UPDATE InvoiceJoin SET iLineStatus = 0, dtRepl = @p2 WHERE iItemId = @p0 AND (iBaseInvInternalKey = @p1 OR iInvInternalKey = @p1)",
                    iItemId, iInvoiceInternalKey, DateTime.Now);
                return true;
            }
            catch (Exception e)
            {
                CLogger.LogErr("BCInvoiceJoin.UpdAfterInvoiceCanceled", e);
                return false;
            }
        }
    }
}
