using System.Data;
// Stand-in for replication to the central server (EZdb.CDoRepl). The server can't be had, so
// a replication request is only logged.
using System;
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
        public static bool InsUpdLocalTbl(CInfoToken p0, string p1, DataTable p2)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
