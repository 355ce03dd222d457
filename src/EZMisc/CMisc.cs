using System;
using System.Windows.Forms;

namespace EZMisc
{
    /// <summary>
    /// Small helpers the screens share.
    /// </summary>
    public static class CMisc
    {
        /// <summary>
        /// Switches the keyboard to the language a page field asks for: "Heb..." or "he" Hebrew,
        /// "Eng..." or "en" English (the first ';' part of the field's name).
        /// </summary>
        public static void InputLang(string sLang)
        {
            string sCulture = sLang.StartsWith("Heb") || sLang == "he" ? "he" : sLang.StartsWith("Eng") || sLang == "en" ? "en" : null;
            if (sCulture == null)
                return;
            foreach (InputLanguage lang in InputLanguage.InstalledInputLanguages)
                if (lang.Culture.TwoLetterISOLanguageName == sCulture)
                {
                    InputLanguage.CurrentInputLanguage = lang;
                    return;
                }
        }

        /// <summary>
        /// A date as the number yyyyMMdd (2024-03-05 gives 20240305), for sorting by date.
        /// </summary>
        public static int ToInt32(DateTime dt)
        {
            return dt.Year * 10000 + dt.Month * 100 + dt.Day;
        }

        /// <summary>
        /// A line's discount amount as a percentage of its price (unit price times quantity); 0
        /// for a line without price.
        /// </summary>
        public static decimal DiscountPercent(decimal cUnitPrice, int iQty, decimal cDiscount)
        {
            return cUnitPrice * iQty == 0 ? 0 : cDiscount * 100 / (cUnitPrice * iQty);
        }

        /// <summary>
        /// A number as text (a scalar's text); 0 when empty or not a number.
        /// </summary>
        public static decimal ToDecimal(string s)
        {
            decimal c;
            return decimal.TryParse(s, out c) ? c : 0;
        }
    }
}
