using EZCommon;
using EZCommon.Cache;

namespace EZdb
{
    /// <summary>
    /// The installation's database and, when there is one, the central web service.
    /// </summary>
    public class CDBInterface : BCDBInterface
    {
        public CWebService Service { get; private set; }

        public CDBInterface(CMdb a_mdb)
        {
            mdb = a_mdb;
        }

        public CDBInterface(CMdb a_mdb, CWebService a_Service)
        {
            mdb = a_mdb;
            Service = a_Service;
        }

        public CDBInterface(CMdb a_mdb, CWebService a_Service, BCCache a_Cache)
        {
            mdb = a_mdb;
            Service = a_Service;
        }
    }
}
