using EZdb;
using EZMisc;
using EZResMgr;

namespace EZCommon
{
    /// <summary>
    /// A reservation of a business item read from the installation's own database.
    /// </summary>
    public class COffLineEditReservation : CEditReservation
    {
        private CInfoToken _Token;
        private CMdb _mdb;

        public COffLineEditReservation(short a_iItemId, CInfoToken a_Token, CMdb a_mdb)
        {
            iItemId = a_iItemId;
            _Token = a_Token;
            _mdb = a_mdb;
            mdb = a_mdb;
        }
    }
}
