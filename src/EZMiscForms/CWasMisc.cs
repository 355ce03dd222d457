using System.IO;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// Helpers for the HTML screens.
    /// </summary>
    public static class CWasMisc
    {
        /// <summary>
        /// The text of a screen's page from the html folder.
        /// </summary>
        public static string InnerHTML(string sName, CMdb a_mdb, CInfoToken a_Token, eLang_t a_eLang)
        {
            return File.ReadAllText(Path.Combine(a_Token.sHtmlDir, sName));
        }
    }
}
