using System.Text.RegularExpressions;

namespace EZCommon
{
    /// <summary>
    /// A card swiped on the magnetic reader: the card number and expiry read from its track
    /// (track 2 ";number=YYMM...?" or track 1 "%Bnumber^name^YYMM...?"). A local Isracard has
    /// an 8 or 9 digit number.
    /// </summary>
    public class CCMagneticReader
    {
        public CCMagneticReader(string a_sTrack)
        {
            eTrackSaparator = eTrackSaparator_e.Default;
            Match m = Regex.Match(a_sTrack, @";(\d{8,19})=(\d\d)(\d\d)");
            if (!m.Success)
                m = Regex.Match(a_sTrack, @"%B(\d{8,19})\^[^^]*\^(\d\d)(\d\d)");
            sCardNo = sCardExpr = sZCreditFormat = "";
            if (!m.Success)
                return;
            sCardNo = m.Groups[1].Value;
            iYear = 2000 + int.Parse(m.Groups[2].Value);
            iMonth = int.Parse(m.Groups[3].Value);
            sCardExpr = m.Groups[3].Value + "/" + m.Groups[2].Value;
            sZCreditFormat = sCardNo + "=" + m.Groups[2].Value + m.Groups[3].Value;
            bIsraeliLocalIsracard = sCardNo.Length < 10;
        }
        public bool bIsraeliLocalIsracard { get; set; }
        public eTrackSaparator_e eTrackSaparator { get; set; }
        public int iMonth { get; set; }
        public int iYear { get; set; }
        /// <summary>The expiry as MM/YY.</summary>
        public string sCardExpr { get; set; }
        public string sCardNo { get; set; }
        /// <summary>The track as the clearing service takes it: number=YYMM.</summary>
        public string sZCreditFormat { get; set; }
    }
}
