using System;
using System.Collections.Generic;
using System.Data;
using EZdb;

namespace EZCommon
{
    /// <summary>
    /// Extras of a business item's price list (ItemExtrasPriceList) with their VAT and owner's share.
    /// </summary>
    public class CExtrasList
    {
        private CDBInterface _DBInterface;
        private Dictionary<int, CExtra> _dicExtras = new Dictionary<int, CExtra>();

        public CExtrasList(CDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
        }

        /// <summary>
        /// The extra, null when it was not loaded.
        /// </summary>
        public CExtra GetExtraBy_iExtraId(int iExtraId)
        {
            CExtra oExtra;
            return _dicExtras.TryGetValue(iExtraId, out oExtra) ? oExtra : null;
        }

        /// <summary>
        /// Loads the item's extras, only iExtraId when it is above 0; descriptions are kept in one language.
        /// </summary>
        public void LoadFromDB(short iItemId, int iExtraId, eLang_t eLang)
        {
            DataSet ds = _DBInterface.mdb.ds("SELECT * FROM ItemExtrasPriceList WHERE iItemId = @p0 AND (@p1 <= 0 OR iExtraId = @p1)", (int)iItemId, iExtraId);
            foreach (DataRow dr in ds.Tables[0].Rows)
                _dicExtras[Convert.ToInt32(dr["iExtraId"])] = new CExtra
                {
                    sDesc = dr["sDesc"].ToString(),
                    bVatFree = Convert.ToBoolean(dr["bVatFree"]),
                    bTuristNoVat = Convert.ToBoolean(dr["bTuristNoVat"]),
                    cPropertyOwnerPercent = Convert.ToDecimal(dr["cPropertyOwnerPercent"])
                };
        }
    }
}
