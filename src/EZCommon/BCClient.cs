/*
 * Holds a client's details as plain settable properties, with no logic tying them together:
 * identifiers, language, address lines, zip code, phones, fax, email, ID and a flag.
 */
namespace EZCommon
{
    public class BCClient
    {
        public bool bNoVat { get; set; }
        public int iClientId { get; set; }
        public int iItemId { get; set; }
        public int iLang { get; set; }
        public string sAddress { get; set; }
        public string sAddress2 { get; set; }
        public string sEmailAdd { get; set; }
        public string sFax { get; set; }
        public string sFullName { get; set; }
        public string sID { get; set; }
        public string sTel1 { get; set; }
        public string sTel2 { get; set; }
        public string sZipCode { get; set; }
    }
}
