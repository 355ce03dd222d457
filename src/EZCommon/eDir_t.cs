namespace EZCommon
{
    /// <summary>
    /// Writing direction of a language. Names of the same direction share a value.
    /// </summary>
    public enum eDir_t
    {
        LTR = 0,
        LeftToRight = 0,
        LeftRight = 0,
        DIR_LTR = 0,
        RTL = 1,
        eRight = 1
    }
}
