using System;
using EZCommon;
using EZdb;

namespace EZResMgr.MyClasses
{
    /// <summary>
    /// The accounting codes of one item of a business item (room, extra, department...) for a
    /// sales segment (ItemBarcodes table). sItemInternalCode is "type-key[-room]".
    /// </summary>
    public abstract class CItemBarcodeLine
    {
        public int iItemId { get; set; }
        public string sItemInternalCode { get; set; }
        public int iSalesSegment { get; set; }
        public string sCode { get; set; }
        public string sCode2 { get; set; }
        public string sProfitCenter { get; set; }

        public abstract bool InsUpd();

        /// <summary>
        /// Inserts the codes, or replaces those saved for the same item, key and segment.
        /// </summary>
        protected bool InsUpd(CMdb a_mdb)
        {
            try
            {
                a_mdb.Execute("INSERT OR REPLACE INTO ItemBarcodes (iItemId, sItemInternalCode, iSalesSegment, sBarcode, sBarcode2, sProfitCenter)" +
                    " VALUES (@p0, @p1, @p2, @p3, @p4, @p5)", iItemId, sItemInternalCode, iSalesSegment, sCode, sCode2, sProfitCenter);
                return true;
            }
            catch (Exception e)
            {
                CLogger.LogErr("CItemBarcodeLine.InsUpd", e);
                return false;
            }
        }
    }
}
