using System;
using EZCommon;
using EZdb;

namespace EZResMgr
{
    /// <summary>
    /// The link of an issued document (InvoiceHeader of the invoice item) to a reservation order.
    /// </summary>
    public class CJoinInvoiceOrder
    {
        public int iItemId { get; set; }
        public int iInvoiceItemId { get; set; }
        public int iOrderId { get; set; }
        public int iInvoiceInternalKey { get; set; }

        /// <summary>
        /// Sets the document's order. The web service, when given, applies it to its database.
        /// </summary>
        public bool MakeJoin(CMdb a_mdb, CWebService a_Service)
        {
            return SetOrder(a_mdb, a_Service, iOrderId, 0);
        }

        /// <summary>
        /// Clears the document's order, when it is this order.
        /// </summary>
        public bool DelJoin(CMdb a_mdb, CWebService a_Service)
        {
            return SetOrder(a_mdb, a_Service, 0, iOrderId);
        }

        private bool SetOrder(CMdb a_mdb, CWebService a_Service, int iNewOrderId, int iOldOrderId)
        {
            try
            {
                return (a_Service != null ? a_Service.mdb : a_mdb).Execute("UPDATE InvoiceHeader SET iOrderId = @p0 WHERE iItemId = @p1 AND iInvoiceInternalKey = @p2 AND ifnull(iOrderId, 0) = @p3",
                    iNewOrderId, iInvoiceItemId, iInvoiceInternalKey, iOldOrderId) > 0;
            }
            catch (Exception e)
            {
                CLogger.LogErr("CJoinInvoiceOrder.SetOrder", e);
                return false;
            }
        }
    }
}
