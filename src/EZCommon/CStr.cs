using System.Security;

namespace EZCommon
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class CStr
    {
        /// <summary>
        /// The text with the XML markup characters escaped, ready to sit in an element.
        /// </summary>
        public static string ParseXmlCompitible(string s)
        {
            return s == null ? "" : SecurityElement.Escape(s);
        }
    }
}
