using System.Collections.Generic;
using System;
using System.Data;
using System.IO;
using System.Text.RegularExpressions;
using EZCommon;
using Mono.Data.Sqlite;

namespace EZdb
{
    /// <summary>
    /// The installation's own database: a SQLite file, created from the Db folder (Schema.sql,
    /// Seed.sql) when it is missing. Db/Queries holds the named queries, their parts split by '~'.
    /// </summary>
    public class CMdb
    {
        private SqliteConnection _conn;
        private string _sDbDir;

        /// <summary>
        /// The connection stays open for the life of the object, so this only keeps the callers' wish.
        /// </summary>
        public bool bKeepConnOpen { get; set; }

        static CMdb()
        {
            CSqlFunctions.Register();
        }

        public CMdb(string a_sDbFile, string a_sDbDir)
        {
            _sDbDir = a_sDbDir;
            bool bNew = !File.Exists(a_sDbFile);
            _conn = new SqliteConnection("Data Source=" + a_sDbFile);
            _conn.Open();
            if (bNew)
            {
                ExecuteSQL(File.ReadAllText(Path.Combine(_sDbDir, "Schema.sql")));
                ExecuteSQL(File.ReadAllText(Path.Combine(_sDbDir, "Seed.sql")));
            }
        }

        /// <summary>
        /// Closes the connection (its owner is done with the database).
        /// </summary>
        public void Close()
        {
            _conn.Close();
        }

        private SqliteCommand Command(string sSql, object[] args)
        {
            SqliteCommand cmd = new SqliteCommand(sSql, _conn);
            for (int i = 0; i < args.Length; i++)
                cmd.Parameters.AddWithValue("@p" + i, args[i] ?? DBNull.Value);
            return cmd;
        }

        /// <summary>
        /// Runs new SQL whose values come as parameters @p0, @p1, ...
        /// </summary>
        public object Scalar(string sSql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sSql, args))
                return cmd.ExecuteScalar();
        }

        public int Execute(string sSql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sSql, args))
                return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// A scalar's text; sDefault when the query found nothing or NULL.
        /// </summary>
        private static string sText(object o, string sDefault)
        {
            return o == null || o == DBNull.Value ? sDefault : o.ToString();
        }

        public DataSet ds(string sSql)
        {
            DataSet ds = new DataSet();
            using (SqliteDataAdapter da = new SqliteDataAdapter(sSql, _conn))
                da.Fill(ds);
            return ds;
        }

        /// <summary>
        /// The rows of new SQL whose values come as parameters @p0, @p1, ...
        /// </summary>
        public DataSet ds(string sSql, params object[] args)
        {
            DataSet ds = new DataSet();
            using (SqliteCommand cmd = Command(sSql, args))
            using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
                da.Fill(ds);
            return ds;
        }

        /// <summary>
        /// The rows of a named query whose values come as parameters by the names it uses (@iItemId, @dtStart, ...).
        /// </summary>
        public DataSet ds(string sSql, Dictionary<string, object> dicArgs)
        {
            DataSet ds = new DataSet();
            using (SqliteCommand cmd = new SqliteCommand(sSql, _conn))
            {
                foreach (KeyValuePair<string, object> kv in dicArgs)
                    cmd.Parameters.AddWithValue(kv.Key, kv.Value);
                using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
                    da.Fill(ds);
            }
            return ds;
        }

        public string ExecuteScaler(string sSql)
        {
            object o = Scalar(sSql);
            return sText(o, "");
        }

        public int ExecuteIntScalar(string sSql)
        {
            object o = Scalar(sSql);
            return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o);
        }

        public bool ExecuteSQL(string sSql)
        {
            Execute(sSql);
            return true;
        }

        /// <summary>
        /// A global parameter, "" when it is not set.
        /// </summary>
        public string GetParam(string sName)
        {
            return GetParam(0, sName);
        }

        /// <summary>
        /// A parameter of a business item (item 0 holds the global ones), "" when it is not set.
        /// </summary>
        public string GetParam(int iItemId, string sName)
        {
            object o = Scalar("SELECT sValue FROM Params WHERE iItemId = @p0 AND sName = @p1", iItemId, sName);
            return sText(o, "");
        }

        public void SetParam(string sName, string sValue)
        {
            SetParam(0, sName, sValue);
        }

        public void SetParam(short iItemId, string sName, string sValue)
        {
            Execute("INSERT OR REPLACE INTO Params (iItemId, sName, sValue) VALUES (@p0, @p1, @p2)", (int)iItemId, sName, sValue);
        }

        /// <summary>
        /// A global date parameter, stored as yyyy-MM-dd HH:mm:ss; 2001-01-01 when it is not set.
        /// </summary>
        public DateTime GetdtParam(string sName)
        {
            string s = GetParam(sName);
            return s == "" ? new DateTime(2001, 1, 1) : Convert.ToDateTime(s);
        }

        public void SetParam(string sName, DateTime dtValue)
        {
            SetParam(sName, dtValue.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>
        /// A client's name (Clients.sFullName), "" when there is none.
        /// </summary>
        public string sClientName(short iItemId, int iClientId)
        {
            object o = Scalar("SELECT sFullName FROM Clients WHERE iItemId = @p0 AND iClientId = @p1", (int)iItemId, iClientId);
            return sText(o, "");
        }

        /// <summary>
        /// The item's details for a report's XML: InvoiceBusinessName, HPNumber, from the item's
        /// params InvoiceBusinessName / sHPNumber (suffixed by the HP index when it is above 0).
        /// </summary>
        public string xmlItemInfo(short iItemId, short iHPIndex)
        {
            string sIndex = iHPIndex > 0 ? iHPIndex.ToString() : "";
            return "<InvoiceBusinessName>" + CStr.ParseXmlCompitible(GetParam(iItemId, "InvoiceBusinessName" + sIndex)) + "</InvoiceBusinessName>" +
                "<HPNumber>" + CStr.ParseXmlCompitible(GetParam(iItemId, "sHPNumber" + sIndex)) + "</HPNumber>";
        }

        /// <summary>
        /// As xmlItemInfo; the item's details are kept in one language.
        /// </summary>
        public string xmlItemInfo(short iItemId, short iHPIndex, eLang_t eLang)
        {
            return xmlItemInfo(iItemId, iHPIndex);
        }

        /// <summary>
        /// The text of a message number in the language, else in any language, else the number.
        /// </summary>
        public string Msg(int iMsgId, eLang_t eLang)
        {
            object o = Scalar("SELECT sMsg FROM Messages WHERE iMsgId = @p0 ORDER BY iLang = @p1 DESC LIMIT 1", iMsgId, (int)eLang);
            return sText(o, iMsgId.ToString());
        }

        /// <summary>
        /// A word in the language; the word itself when the dictionary lacks it.
        /// </summary>
        public string Translate(string sKey, eLang_t eLang)
        {
            object o = Scalar("SELECT sText FROM Dictionary WHERE sKey = @p0 AND iLang = @p1", sKey, (int)eLang);
            return sText(o, sKey);
        }

        /// <summary>
        /// The text of a named query (Db/Queries/name.sql); its parts are split by '~'.
        /// </summary>
        public string SQLQuery(string sName)
        {
            return File.ReadAllText(Path.Combine(_sDbDir, "Queries", sName + ".sql"));
        }

        /// <summary>
        /// The business item's name (Items.sName).
        /// </summary>
        public string ItemName(short iItemId, eLang_t eLang)
        {
            object o = Scalar("SELECT sName FROM Items WHERE iItemId = @p0", (int)iItemId);
            return sText(o, "");
        }

        /// <summary>
        /// A sub-item's (room's) name (SubItems.sName), "" when there is none; names are kept in one language.
        /// </summary>
        public string SubItemName(int iSubItemId, eLang_t eLang)
        {
            return SubItemName(iSubItemId);
        }

        /// <summary>
        /// A word in the language, its first letter capital when bFirstUpper.
        /// </summary>
        public string Translate(bool bFirstUpper, string sKey, eLang_t eLang)
        {
            string s = Translate(sKey, eLang);
            return bFirstUpper && s.Length > 0 ? char.ToUpper(s[0]) + s.Substring(1) : s;
        }

        /// <summary>
        /// A client's name; the item's clients are kept under its parent item.
        /// </summary>
        public string sClientName(CItem oItem, int iClientId)
        {
            return sClientName(oItem.iParentItemId, iClientId);
        }

        public string SubItemName(int iSubItemId)
        {
            object o = Scalar("SELECT sName FROM SubItems WHERE iSubItemId = @p0", iSubItemId);
            return sText(o, "");
        }

        /// <summary>
        /// Removes the "--" remarks, to the end of their lines, from a query.
        /// </summary>
        public string RemoveRemarks(string sSql)
        {
            return Regex.Replace(sSql, "--[^\r\n]*", "");
        }

        /// <summary>
        /// The orders report's rows (CRptOrders.Get) as a DataSet whose first table holds them.
        /// </summary>
        public DataSet ConvertTodsRptOrders(object oRptOrders)
        {
            DataSet ds = new DataSet();
            ds.Tables.Add(((DataTable)oRptOrders).Copy());
            return ds;
        }

        /// <summary>
        /// The client whose first or second phone is sTel, 0 when there is none.
        /// </summary>
        public int ClientIdByTel(short iItemId, string sTel)
        {
            object o = Scalar("SELECT iClientId FROM Clients WHERE iItemId = @p0 AND (sTel1 = @p1 OR sTel2 = @p1) ORDER BY iClientId LIMIT 1", (int)iItemId, sTel);
            return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o);
        }

        /// <summary>
        /// The next client after iAfterClientId with the phone sTel, else the first; 0 when none has it.
        /// </summary>
        public int ClientIdByTel(short iItemId, string sTel, int iAfterClientId)
        {
            object o = Scalar("SELECT iClientId FROM Clients WHERE iItemId = @p0 AND (sTel1 = @p1 OR sTel2 = @p1) ORDER BY iClientId <= @p2, iClientId LIMIT 1", (int)iItemId, sTel, iAfterClientId);
            return o == null || o == DBNull.Value ? 0 : Convert.ToInt32(o);
        }

        /// <summary>
        /// A long parameter of a business item (a path, a text); Params keeps it as any other.
        /// </summary>
        public string GetParamLong(short iItemId, string sName)
        {
            return GetParam(iItemId, sName);
        }

        /// <summary>
        /// A room's name in a sub item (tblSIRoomsNames.sRoomName), "" when there is none.
        /// </summary>
        public string RoomName(short iItemId, short iRoomId, eLang_t eLang)
        {
            object o = Scalar("SELECT sRoomName FROM tblSIRoomsNames WHERE iItemId = @p0 AND iRoomId = @p1 ORDER BY iSubItemId LIMIT 1", (int)iItemId, (int)iRoomId);
            return sText(o, "");
        }

        /// <summary>
        /// Writes the rate of an order kept in that currency (Orders.cExchangeRate).
        /// </summary>
        public void UpdateOrder_ExchangeRate(int iItemId, int iOrderId, short iCurrency, decimal cExchangeRate)
        {
            Execute("UPDATE Orders SET cExchangeRate = @p3 WHERE iItemId = @p0 AND iOrderId = @p1 AND iCurrency = @p2", iItemId, iOrderId, (int)iCurrency, cExchangeRate);
        }

        /// <summary>
        /// The item's coupon types by id (CouponTypes); only iCouponId when it is above 0, only
        /// the active ones when bActiveOnly.
        /// </summary>
        public Dictionary<short, CCouponType> dicCouponTypes(bool bActiveOnly, int iItemId, int iCouponId)
        {
            Dictionary<short, CCouponType> dic = new Dictionary<short, CCouponType>();
            DataSet dsTypes = ds("SELECT * FROM CouponTypes WHERE iItemId = @p0 AND (@p1 <= 0 OR iCouponId = @p1) AND (@p2 = 0 OR bActive = 1) ORDER BY iCouponId",
                iItemId, iCouponId, bActiveOnly ? 1 : 0);
            foreach (DataRow dr in dsTypes.Tables[0].Rows)
            {
                CCouponType oType = new CCouponType
                {
                    iCouponId = Convert.ToInt16(dr["iCouponId"]),
                    sDesc = dr["sDesc"].ToString(),
                    cCouponValue = Convert.ToDecimal(dr["cCouponValue"]),
                    eCouponType = (eCouponType_t)Convert.ToInt16(dr["iCouponType"])
                };
                dic[oType.iCouponId] = oType;
            }
            return dic;
        }

        /// <summary>
        /// The item's status rows of a table kind (tblStatus: iStatusId, sDesc), by id.
        /// </summary>
        public DataView dvtblStatus(short iItemId, string sTblName)
        {
            return ds("SELECT iStatusId, sDesc FROM tblStatus WHERE iItemId = @p0 AND sTblName = @p1 ORDER BY iStatusId", (int)iItemId, sTblName).Tables[0].DefaultView;
        }

        /// <summary>
        /// The business item's e-mail address (item parameter sEmailAdd), "" when it is not set.
        /// </summary>
        public string sEmailAdd(short iItemId)
        {
            return GetParam(iItemId, "sEmailAdd");
        }
    }
}
