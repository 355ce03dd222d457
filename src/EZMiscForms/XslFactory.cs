using System.IO;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// Where the reports' stylesheets are.
    /// </summary>
    public static class XslFactory
    {
        /// <summary>
        /// The full path of a report's stylesheet (.xsl) in the html folder.
        /// </summary>
        public static string XmlXslPath(CInfoToken a_Token, CMdb a_mdb, eLang_t a_eLang, string sXslName)
        {
            return Path.Combine(a_Token.sHtmlDir, sXslName);
        }
    }
}
