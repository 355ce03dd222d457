// Stand-in for the central web service (EZdb.CWebService). The server behind it can't be had,
// so each call applies the same change to the installation's own database.
using EZMisc;

namespace EZdb
{
    public partial class CWebService
    {
        internal CMdb mdb { get; private set; }

        public CWebService(CInfoToken a_Token)
        {
            mdb = a_Token.mdb;
        }
    }
}
