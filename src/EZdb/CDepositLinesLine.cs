using System;
using EZCommon;
using EZMisc;

namespace EZdb
{
    /// <summary>
    /// A payment line (InvoiceTender line) put into a bank deposit (DepositLines table).
    /// </summary>
    public class CDepositLinesLine
    {
        private CMdb _mdb;

        public int iDepositId { get; set; }
        public int iInvoiceTenderLineId { get; set; }
        public int iItemId { get; set; }
        /// <summary>The line's number in the deposit; 0: the next one.</summary>
        public int iLineId { get; set; }

        public CDepositLinesLine(CInfoToken a_Token, CMdb a_mdb)
        {
            _mdb = a_mdb;
        }

        /// <summary>
        /// Writes the line into the deposit (replacing a line of the same number). False when it
        /// could not be written.
        /// </summary>
        public bool Upd()
        {
            try
            {
                int iLine = iLineId;
                if (iLine == 0)
                    iLine = Convert.ToInt32(_mdb.Scalar("SELECT ifnull(max(iLineId), 0) + 1 FROM DepositLines WHERE iItemId = @p0 AND iDepositId = @p1", iItemId, iDepositId));
                _mdb.Execute("INSERT OR REPLACE INTO DepositLines (iItemId, iDepositId, iLineId, iInvoiceTenderLineId, dtRepl) VALUES (@p0, @p1, @p2, @p3, @p4)",
                    iItemId, iDepositId, iLine, iInvoiceTenderLineId, DateTime.Now);
                return true;
            }
            catch (Exception err)
            {
                CLogger.LogErr("CDepositLinesLine.Upd", err);
                return false;
            }
        }
    }
}
