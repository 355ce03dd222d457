namespace EZdb
{
    /// <summary>
    /// Where a record is read and written: the local database, and the central web service when
    /// the installation works through it.
    /// </summary>
    public class CDBInterface
    {
        public CMdb mdb { get; private set; }
        public CWebService Service { get; private set; }

        public CDBInterface(CMdb a_mdb, CWebService a_Service)
        {
            Service = a_Service;
            // The service stand-in works on the installation's own database.
            mdb = a_mdb ?? (a_Service != null ? a_Service.mdb : null);
        }
    }
}
