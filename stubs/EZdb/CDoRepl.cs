// Stand-in for replication to the central server (EZdb.CDoRepl). The server can't be had, so
// a replication request is only logged; rows the server answered are written to the local table.
using System;
using System.Data;
using EZCommon;
using EZMisc;

namespace EZdb
{
    public static class CDoRepl
    {
        public static void ReplOnDiferentThread(CInfoToken a_Token)
        {
            CLogger.LogErr("CDoRepl.ReplOnDiferentThread", new InvalidOperationException("no replication server; item " + a_Token.iItemId));
        }

        public static void ReplOneTbl_OnDiferentThread(CInfoToken a_Token, string sTblName, DateTime dtFrom)
        {
            CLogger.LogErr("CDoRepl.ReplOneTbl_OnDiferentThread", new InvalidOperationException("no replication server; table " + sTblName + ", item " + a_Token.iItemId));
        }

        /// <summary>
        /// Writes rows (the server's answer) into the local table of that name, replacing rows of
        /// the same key; false when one could not be written.
        /// </summary>
        public static bool InsUpdLocalTbl(CInfoToken a_Token, string sTblName, DataTable dtRows)
        {
            try
            {
                string sCols = "", sParams = "";
                for (int i = 0; i < dtRows.Columns.Count; i++)
                {
                    sCols += (i > 0 ? ", " : "") + dtRows.Columns[i].ColumnName;
                    sParams += (i > 0 ? ", " : "") + "@p" + i;
                }
                foreach (DataRow dr in dtRows.Rows)
                    a_Token.mdb.Execute("INSERT OR REPLACE INTO " + sTblName + " (" + sCols + ") VALUES (" + sParams + ")", dr.ItemArray);
                return true;
            }
            catch (Exception e)
            {
                CLogger.LogErr("CDoRepl.InsUpdLocalTbl " + sTblName, e);
                return false;
            }
        }
    }
}
