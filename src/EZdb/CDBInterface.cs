using EZCommon;

namespace EZdb
{
    /// <summary>
    /// The data access over the installation's own database.
    /// </summary>
    public class CDBInterface : BCDBInterface
    {
        public CDBInterface(CMdb a_mdb)
        {
            mdb = a_mdb;
        }
    }
}
