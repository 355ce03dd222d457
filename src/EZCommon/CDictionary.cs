using EZdb;

namespace EZCommon
{
    /// <summary>
    /// The token's dictionary, as the screens that cast to it know it.
    /// </summary>
    public class CDictionary : BCDictionary
    {
        public CDictionary(CMdb a_mdb, eLang_t a_eLang) : base(a_mdb, a_eLang)
        {
        }

    }
}
