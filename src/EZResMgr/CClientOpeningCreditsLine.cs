using System;
using EZdb;

namespace EZResMgr
{
    /// <summary>
    /// One opening balance of a client (ClientOpeningCredits table): the invoices and receipts
    /// carried in from before the program, with the order and the date they belong to.
    /// </summary>
    public class CClientOpeningCreditsLine
    {
        public int iLineId { get; set; }
        public int iClientId { get; set; }
        public int iOrderId { get; set; }
        public DateTime dtValue { get; set; }
        public decimal cInvoice { get; set; }
        public decimal cReciept { get; set; }
        public string sRemark { get; set; }
        /// <summary>The local database (single installation); else Service is used.</summary>
        public CMdb mdb { get; set; }
        public CWebService Service { get; set; }

        /// <summary>
        /// Inserts the line (iLineId 0 takes the item's next line id) or updates an existing one.
        /// </summary>
        public void InsUpd(short iItemId)
        {
            // The service applies the change to the same database.
            CMdb l_mdb = mdb ?? Service.mdb;
            if (iLineId == 0)
            {
                iLineId = Convert.ToInt32(l_mdb.Scalar("SELECT ifnull(max(iLineId), 0) + 1 FROM ClientOpeningCredits WHERE iItemId = @p0", (int)iItemId));
                l_mdb.Execute("INSERT INTO ClientOpeningCredits (iItemId, iLineId, iClientId, iOrderId, dtValue, cInvoice, cReciept, sRemark)" +
                    " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", (int)iItemId, iLineId, iClientId, iOrderId, dtValue, cInvoice, cReciept, sRemark);
            }
            else
                l_mdb.Execute("UPDATE ClientOpeningCredits SET iClientId = @p2, iOrderId = @p3, dtValue = @p4, cInvoice = @p5, cReciept = @p6, sRemark = @p7" +
                    " WHERE iItemId = @p0 AND iLineId = @p1", (int)iItemId, iLineId, iClientId, iOrderId, dtValue, cInvoice, cReciept, sRemark);
        }
    }
}
