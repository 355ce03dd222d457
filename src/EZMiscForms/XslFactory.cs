using System.IO;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZMiscForms
{
    /// <summary>
    /// The report pages' XSL transforms, kept beside the pages in the html folder.
    /// </summary>
    public static class XslFactory
    {
        /// <summary>
        /// The path of an XSL transform (e.g. "Deposit.xsl") for XslCompiledTransform.Load.
        /// </summary>
        public static string XmlXslPath(CInfoToken a_Token, CMdb a_mdb, eLang_t a_eLang, string sXslName)
        {
            return Path.Combine(a_Token.sHtmlDir, sXslName);
        }
    }
}
