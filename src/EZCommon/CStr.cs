namespace EZCommon
{
    /// <summary>
    /// String helpers.
    /// </summary>
    public static class CStr
    {
        /// <summary>
        /// The text made fit for an XML element's content: &amp; &lt; &gt; and quotes escaped.
        /// </summary>
        public static string ParseXmlCompitible(string s)
        {
            return s.Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;").Replace("\"", "&quot;").Replace("'", "&apos;");
        }
    }
}
