using System;
using EZCommon;
using EZMisc;

namespace EZdb
{
    /// <summary>
    /// A bank deposit of the invoice item (DepositHeader table); its lines are CDepositLinesLine.
    /// </summary>
    public class CDepositHeaderLine
    {
        private CMdb _mdb;

        public DateTime dtDate { get; set; }
        public DateTime dtUpdate { get; set; }
        public int iCreatedBy { get; set; }
        public int iUpdateBy { get; set; }

        public CDepositHeaderLine(CInfoToken a_Token, CMdb a_mdb)
        {
            _mdb = a_mdb;
        }

        /// <summary>
        /// Records a new deposit under the invoice item, numbered after the item's last one, for
        /// the business item and company index. Returns its id, 0 when it could not be recorded.
        /// </summary>
        public int InsDeposit(short iInvoiceItemId, short iItemId, short iHPIndex)
        {
            try
            {
                int iDepositId = Convert.ToInt32(_mdb.Scalar("SELECT ifnull(max(iDepositId), 0) + 1 FROM DepositHeader WHERE iItemId = @p0", (int)iInvoiceItemId));
                _mdb.Execute("INSERT INTO DepositHeader (iItemId, iDepositId, iResItemId, iHPIndex, dtDate, iCreatedBy, dtUpdate, iUpdateBy, dtRepl) " +
                    "VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                    (int)iInvoiceItemId, iDepositId, (int)iItemId, (int)iHPIndex, dtDate, iCreatedBy, dtUpdate, iUpdateBy, DateTime.Now);
                return iDepositId;
            }
            catch (Exception err)
            {
                CLogger.LogErr("CDepositHeaderLine.InsDeposit", err);
                return 0;
            }
        }
    }
}
