using EZdb;

namespace EZResMgr.MyClasses
{
    /// <summary>
    /// Item codes saved through the central web service.
    /// </summary>
    public class CItemBarcodeLineOnLine : CItemBarcodeLine
    {
        public CWebService Service { get; set; }

        public override bool InsUpd()
        {
            // The service applies the change to the database behind it.
            return InsUpd(Service.mdb);
        }
    }
}
