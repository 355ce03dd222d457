/*
 * Holds a credit card and round-trips it through caret-separated text. ToString writes eleven
 * fields in a fixed order and FromString reads them back by position, so the two must change
 * together.
 */
using System;

namespace EZCommon
{
    public class CCard
    {
        public CCard()
        {
        }
        public bool bActive { get; set; }
        public bool bChecked { get; set; }
        public bool bEzToken { get; set; }
        public bool bSolid { get; set; }
        public decimal cAouthorization { get; set; }
        public DateTime dtAouthorization { get; set; }
        public int iCardType { get; set; }
        public int iExpMonth { get; set; }
        public int iExpYear { get; set; }
        public string sAouthorizationNo { get; set; }
        public string sCardNo { get; set; }
        public string sCVV { get; set; }
        public string sExp { get; set; }
        public string sID { get; set; }
        public string sToken { get; set; }
        /// <summary>
        /// The card as it is kept (OrderCreditCards.sCard): type^number^expiry MMYY^owner id^CVV^token^EZ token^authorisation
        /// number^authorised amount^authorisation date (yyyy-MM-dd)^checked.
        /// </summary>
        public override string ToString()
        {
            // The amount is written with the invariant culture so a comma decimal separator cannot
            // break parsing. A card never given an authorisation date writes 0001-01-01. bActive
            // and bSolid are not written.
            return string.Join("^", iCardType, sCardNo, sExp, sID, sCVV, sToken, bEzToken, sAouthorizationNo,
                cAouthorization.ToString(System.Globalization.CultureInfo.InvariantCulture), dtAouthorization.ToString("yyyy-MM-dd"), bChecked);
        }

        /// <summary>
        /// Takes the card from its kept text (ToString); missing trailing fields stay empty.
        /// </summary>
        public void FromString(string p0)
        {
            // A null text is read as empty and gives one empty field, so every member falls back
            // to its default: type 0, empty strings, false flags, amount 0.
            string[] a = (p0 ?? "").Split('^');
            Func<int, string> f = i => i < a.Length ? a[i] : "";
            int iType;
            int.TryParse(f(0), out iType);
            iCardType = iType;
            sCardNo = f(1);
            sExp = f(2);
            sID = f(3);
            sCVV = f(4);
            sToken = f(5);
            // Flags are compared with true.ToString(), "True", which is what string.Join wrote;
            // any other text, including "true", gives false.
            bEzToken = f(6) == true.ToString();
            sAouthorizationNo = f(7);
            decimal c;
            cAouthorization = decimal.TryParse(f(8), System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out c) ? c : 0;
            DateTime dt;
            // An unreadable or missing date becomes 2001-01-01 rather than DateTime.MinValue.
            dtAouthorization = DateTime.TryParseExact(f(9), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out dt) ? dt : new DateTime(2001, 1, 1);
            bChecked = f(10) == true.ToString();
        }
    }
}
