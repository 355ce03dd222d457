/*
 * Wraps a database handle and a default language so callers can translate a key without passing
 * the language each time; every overload hands the key to the database's Translate.
 */
using EZdb;

namespace EZCommon
{
    /// <summary>
    /// Translates the program's words into the token's language (Dictionary table).
    /// </summary>
    public class BCDictionary
    {
        private CMdb _mdb;
        private eLang_t _eLang;

        public BCDictionary(CMdb a_mdb, eLang_t a_eLang)
        {
            _mdb = a_mdb;
            _eLang = a_eLang;
        }

        public string Translate(string sKey)
        {
            return _mdb.Translate(sKey, _eLang);
        }

        public string Translate(string sKey, int iLang)
        {
            // The int is cast directly to eLang_t, so the caller must pass a number that matches
            // an eLang_t value.
            return _mdb.Translate(sKey, (eLang_t)iLang);
        }

        public string Translate(string sKey, eLang_t a_eLang)
        {
            return _mdb.Translate(sKey, a_eLang);
        }
    }
}
