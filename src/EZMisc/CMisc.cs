using System;
using System.Globalization;
using System.Windows.Forms;

namespace EZMisc
{
    /// <summary>
    /// Small helpers the screens share.
    /// </summary>
    public static class CMisc
    {
        /// <summary>
        /// Switches the keyboard to the language a page field asks for: "Heb..."/"he" Hebrew,
        /// "Eng..."/"en" English (the first ';' part of the field's name).
        /// </summary>
        public static void InputLang(string sLang)
        {
            string sCulture = sLang.StartsWith("he", StringComparison.OrdinalIgnoreCase) ? "he" : sLang.StartsWith("en", StringComparison.OrdinalIgnoreCase) ? "en" : null;
            if (sCulture == null)
                return;
            foreach (InputLanguage lang in InputLanguage.InstalledInputLanguages)
                if (lang.Culture.TwoLetterISOLanguageName == sCulture)
                {
                    InputLanguage.CurrentInputLanguage = lang;
                    return;
                }
        }
    }
}
