using System.IO;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// Where the reports' and lists' XSL files are.
    /// </summary>
    public static class XslFactory
    {
        /// <summary>
        /// The path of an XSL file in the html folder.
        /// </summary>
        public static string XmlXslPath(CInfoToken a_Token, CMdb a_mdb, eLang_t a_eLang, string sName)
        {
            return Path.Combine(a_Token.sHtmlDir, sName);
        }
    }
}
