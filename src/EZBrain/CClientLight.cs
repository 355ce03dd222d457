/*
 * Holds a client's name, VAT exemption and language. Setting iClientId queries Clients for the
 * constructor's item and copies the row in. The constructor must therefore supply the database
 * interface before the id is set.
 */
using System;
using System.Data;
using EZCommon;

namespace EZBrain
{
    /// <summary>
    /// A client's name, VAT exemption and language (Clients), read when iClientId is set.
    /// </summary>
    public class CClientLight
    {
        private short _iItemId;
        private BCDBInterface _Data;
        private int _iClientId;

        public CClientLight(short a_iItemId, BCDBInterface a_Data)
        {
            _iItemId = a_iItemId;
            _Data = a_Data;
        }

        public bool bClientNoVat { get; set; }
        public eLang_t eLang { get; set; } = eLang_t.Hebrew;
        public string sFullName { get; set; } = "";

        public int iClientId
        {
            get { return _iClientId; }
            set
            {
                _iClientId = value;
                // An id with no row keeps the earlier values: "", false and Hebrew if nothing was
                // read yet.
                DataTable dt = _Data.mdb.ds("SELECT * FROM Clients WHERE iItemId = @p0 AND iClientId = @p1", (int)_iItemId, value).Tables[0];
                if (dt.Rows.Count == 0)
                    return;
                DataRow dr = dt.Rows[0];
                sFullName = dr["sFullName"].ToString();
                // A NULL bNoVat counts as not exempt.
                bClientNoVat = dr["bNoVat"] != DBNull.Value && Convert.ToBoolean(dr["bNoVat"]);
                // iLang is read only when the table has that column and the value is not NULL.
                if (dt.Columns.Contains("iLang") && dr["iLang"] != DBNull.Value)
                    eLang = (eLang_t)Convert.ToInt32(dr["iLang"]);
            }
        }
    }
}
