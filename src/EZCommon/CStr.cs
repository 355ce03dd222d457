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

        /// <summary>
        /// A receipt column: s cut or filled with sPad to iLen characters, kept to the left.
        /// </summary>
        public static string Format(string s, int iLen, string sPad)
        {
            return Format(s, iLen, sPad, true);
        }

        public static string Format(int i, int iLen, string sPad)
        {
            return Format(i.ToString(), iLen, sPad, true);
        }

        /// <summary>
        /// A column kept to the left (bLeftToRight) or to the right.
        /// </summary>
        public static string Format(string s, int iLen, string sPad, bool bLeftToRight)
        {
            if (s.Length >= iLen)
                return s.Substring(0, iLen);
            string sFill = new string(sPad[0], iLen - s.Length);
            return bLeftToRight ? s + sFill : sFill + s;
        }

        /// <summary>
        /// The text in the order a left-to-right printer shows it right to left: the characters
        /// reversed, runs of digits and Latin letters kept as they read ("שלום 12" gives "12 םולש").
        /// </summary>
        public static string ReverseHeb(string s)
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            int i = s.Length - 1;
            while (i >= 0)
            {
                if (char.IsLetterOrDigit(s[i]) && s[i] < 0x0590)
                {
                    int iEnd = i;
                    while (i >= 0 && (char.IsLetterOrDigit(s[i]) || ".,:/-".IndexOf(s[i]) >= 0) && s[i] < 0x0590)
                        i--;
                    sb.Append(s, i + 1, iEnd - i);
                }
                else
                    sb.Append(s[i--]);
            }
            return sb.ToString();
        }

        /// <summary>
        /// A card number kept with the client (CClient.sRemark2), stored as Base64 of its text;
        /// "" when it cannot be read.
        /// </summary>
        public static string DeCode_CreditCardNo(string sCode)
        {
            try
            {
                return System.Text.Encoding.UTF8.GetString(System.Convert.FromBase64String(sCode));
            }
            catch (System.FormatException)
            {
                return "";
            }
        }
    }
}
