namespace EZCommon
{
    /// <summary>
    /// The user's language. Names of the same language share a value.
    /// </summary>
    public enum eLang_t
    {
        ALL_LANGUAGES_t = 0,
        Hebrew = 1,
        HEBREW = 1,
        hebrew = 1,
        Heb = 1,
        HEB = 1,
        eLang_HEB = 1,
        eLang_Hebrew = 1,
        English = 2,
        english = 2,
        ENGLISH = 2,
        ENG = 2,
        Eng = 2
    }
}
