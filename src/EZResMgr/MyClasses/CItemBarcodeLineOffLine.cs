using EZdb;

namespace EZResMgr.MyClasses
{
    /// <summary>
    /// Item codes saved to the installation's own database.
    /// </summary>
    public class CItemBarcodeLineOffLine : CItemBarcodeLine
    {
        private CMdb _mdb;

        public CItemBarcodeLineOffLine(CMdb a_mdb)
        {
            _mdb = a_mdb;
        }

        public override bool InsUpd()
        {
            return InsUpd(_mdb);
        }
    }
}
