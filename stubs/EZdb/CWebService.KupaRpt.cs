// Stand-in for the central web service's register-closing-report calls (EZdb.CWebService): the
// same change is applied to the installation's own database.
using System;

namespace EZdb
{
    public partial class CWebService
    {
        /// <summary>
        /// Inserts a report header when iKupaId is 0 (the next id of the item), else sets its
        /// bActive; returns the report's id.
        /// </summary>
        public short InsUpdKupaRptHeader(short iItemId, short iKupaId, int iClerkId, bool bActive)
        {
            string sNow = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            if (iKupaId == 0)
            {
                iKupaId = Convert.ToInt16(Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iKupaId), 0) FROM KupaRptHeader WHERE iItemId = @p0", (int)iItemId)) + 1);
                mdb.Execute("INSERT INTO KupaRptHeader (iItemId, iKupaId, iClerkId, dtCreated, bActive, dtRepl) VALUES (@p0, @p1, @p2, @p3, @p4, @p3)",
                    (int)iItemId, (int)iKupaId, iClerkId, sNow, bActive);
            }
            else
            {
                mdb.Execute("UPDATE KupaRptHeader SET bActive = @p2, dtRepl = @p3 WHERE iItemId = @p0 AND iKupaId = @p1", (int)iItemId, (int)iKupaId, bActive, sNow);
            }
            return iKupaId;
        }

        /// <summary>
        /// Inserts or replaces a report line; a line id of 0 gets the next id of the item.
        /// </summary>
        public void InsUpdKupaRptLine(short iItemId, short iKupaId, int iLineId, int iInvoiceTenderLineId)
        {
            if (iLineId == 0)
                iLineId = Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iLineId), 0) FROM KupaRptLines WHERE iItemId = @p0", (int)iItemId)) + 1;
            mdb.Execute("INSERT OR REPLACE INTO KupaRptLines (iItemId, iKupaId, iLineId, iInvoiceTenderLineId, dtRepl) VALUES (@p0, @p1, @p2, @p3, @p4)",
                (int)iItemId, (int)iKupaId, iLineId, iInvoiceTenderLineId, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
    }
}
