using System;
using System.Data;
using EZCommon;
using EZMisc;

namespace EZdb
{
    /// <summary>
    /// A client of a business item (Clients, kept under the item's parent): read by Fill, written
    /// by InsUpdClient. What the table does not keep stays empty.
    /// </summary>
    public class CClient : BCClient
    {
        private CMdb _mdb;

        public CClient(CMdb a_mdb)
        {
            _mdb = a_mdb;
            sAddress = sAddress2 = sEmailAdd = sFax = sFullName = sID = sTel1 = sTel2 = sZipCode = "";
            sCID = sDelAttn = sDelCity = sDelCountry = sDelStreet = sINI = sINI2 = sNote = sPassport = sPayoutAllowed = sRemark2 = "";
        }
        public decimal cJoinAllowance { get; set; }
        public decimal cPayoutAccountantIndex { get; set; }
        public int iIntroducedBy { get; set; }
        public int iOrigin { get; set; }
        public int iType { get; set; }
        public int iUserDefine { get; set; }
        public string sCID { get; set; }
        public string sDelAttn { get; set; }
        public string sDelCity { get; set; }
        public string sDelCountry { get; set; }
        public string sDelStreet { get; set; }
        public string sINI { get; set; }
        public string sINI2 { get; set; }
        public string sNote { get; set; }
        public string sPassport { get; set; }
        public string sPayoutAllowed { get; set; }
        public string sRemark2 { get; set; }

        /// <summary>
        /// Reads the client (the data interface reads the same database); iClientId becomes -1
        /// when the item has no such client.
        /// </summary>
        public void Fill(BCDBInterface oDBInterface, short a_iItemId, int a_iClientId)
        {
            DataTable dt = _mdb.ds("SELECT * FROM Clients WHERE iItemId = @p0 AND iClientId = @p1", (int)a_iItemId, a_iClientId).Tables[0];
            iItemId = a_iItemId;
            if (dt.Rows.Count == 0)
            {
                iClientId = -1;
                return;
            }
            DataRow dr = dt.Rows[0];
            iClientId = a_iClientId;
            sFullName = dr["sFullName"].ToString();
            bNoVat = Convert.ToBoolean(dr["bNoVat"]);
            sTel1 = dr["sTel1"].ToString();
            sTel2 = dr["sTel2"].ToString();
            sFax = dr["sFax"].ToString();
            sEmailAdd = dr["sEmailAdd"].ToString();
            sAddress = dr["sAddress"].ToString();
            sAddress2 = dr["sAddress2"].ToString();
            sZipCode = dr["sZipCode"].ToString();
            sID = dr["sID"].ToString();
            iLang = Convert.ToInt32(dr["iLang"]);
            sRemark2 = dr["sRemark2"].ToString();
        }

        /// <summary>
        /// Saves the client; a new one (iClientId 0 or less) gets the item's next id.
        /// </summary>
        public bool InsUpdClient(CInfoToken oToken, CMdb mdb, CWebService oService)
        {
            if (iClientId <= 0)
                iClientId = Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iClientId), 0) + 1 FROM Clients WHERE iItemId = @p0", iItemId));
            mdb.Execute("INSERT OR REPLACE INTO Clients (iItemId, iClientId, sFullName, bNoVat, sTel1, sTel2, sFax, sEmailAdd, sAddress, sAddress2, sZipCode, sID, iLang, sRemark2)" +
                " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11, @p12, @p13)",
                iItemId, iClientId, sFullName, bNoVat, sTel1, sTel2, sFax, sEmailAdd, sAddress, sAddress2, sZipCode, sID, iLang, sRemark2);
            return true;
        }
    }
}
