// Stand-in for the central web service (EZdb.CWebService). The server behind it can't be had,
// so each call applies the same change to the installation's own database.
using EZMisc;

namespace EZdb
{
    public class CWebService
    {
        internal CMdb mdb { get; private set; }

        public CWebService(CInfoToken a_Token)
        {
            mdb = a_Token.mdb;
        }

        /// <summary>The stand-in's database is always at hand.</summary>
        public bool IsOnLine { get { return true; } }

        public bool LoopConnect()
        {
            return true;
        }

        public bool InsUpdItemParam(short iItemId, string sName, string sValue)
        {
            mdb.SetParam(iItemId, sName, sValue);
            return true;
        }
    }
}
