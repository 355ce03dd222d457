using System;
using EZCommon;
using EZdb;

namespace EZBrain
{
    /// <summary>
    /// The paid marks of reservation orders.
    /// </summary>
    public static class CPaidProcs
    {
        /// <summary>
        /// Sets the order's cPaid to the sum of the receipts and invoice-receipts joined to it (the
        /// documents of iInvoiceItemId; an invoice-receipt's own payment: its amount less the earlier
        /// receipts it deducted, which count as receipts), with the lines that bill it in such
        /// documents for several orders (base document type 100; a line's price, stored in its
        /// currency and the document's VAT basis, counts in the country's currency with VAT after the
        /// document's discount), and bPaid when that covers the order's price.
        /// </summary>
        public static bool Upd_Paid_Marks(CDBInterface a_db, EZResMgr.BCInvoice oInvoice, eResPaidMark_WhatChanged_t eWhatChanged)
        {
            return Upd_Paid_Marks(a_db, oInvoice.iItemId, oInvoice.iResItemId, oInvoice.OrderId, eWhatChanged);
        }

        public static bool Upd_Paid_Marks(CDBInterface a_db, short iInvoiceItemId, int iItemId, int iOrderId, eResPaidMark_WhatChanged_t eWhatChanged)
        {
            try
            {
                CMdb mdb = a_db.Service != null ? a_db.Service.mdb : a_db.mdb;
                mdb.Execute("UPDATE Orders SET cPaid = (SELECT ifnull(sum(IH.cAmount - CASE WHEN IH.iInvoiceType = 2 THEN (SELECT ifnull(sum(IJ.cAmount), 0) FROM InvoiceJoin AS IJ" +
                    " WHERE IJ.iItemId = IH.iItemId AND IJ.iBaseInvInternalKey = IH.iInvoiceInternalKey AND IJ.iLineStatus = 1) ELSE 0 END), 0)" +
                    " FROM InvoiceHeader AS IH WHERE IH.iItemId = @p0 AND IH.iOrderId = @p2 AND IH.iInvoiceType IN (1, 2))" +
                    " + (SELECT ifnull(sum(" + EZResMgr.BCInvoice.sLineAmount + "), 0) FROM InvoiceHeader AS IH INNER JOIN InvoiceLines AS IL ON IH.iItemId = IL.iItemId AND IH.iInvoiceInternalKey = IL.iInvoiceInternalKey" +
                    " WHERE IH.iItemId = @p0 AND IH.iOrderId = 0 AND IH.iInvoiceType IN (1, 2) AND IL.iResItemId = @p1 AND IL.iBaseDocType = 100 AND IL.iBaseDocId = @p2)" +
                    " WHERE iItemId = @p1 AND iOrderId = @p2 AND iLineType = 0", (int)iInvoiceItemId, iItemId, iOrderId);
                mdb.Execute("UPDATE Orders SET bPaid = (cPaid > 0 AND cPaid >= ifnull(cPrice, 0))" +
                    " WHERE iItemId = @p0 AND iOrderId = @p1 AND iLineType = 0", iItemId, iOrderId);
                return true;
            }
            catch (Exception e)
            {
                CLogger.LogErr("CPaidProcs.Upd_Paid_Marks", e);
                return false;
            }
        }
    }
}
