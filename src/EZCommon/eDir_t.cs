namespace EZCommon
{
    /// <summary>
    /// Writing direction of the user's language. Names of the same direction share a value.
    /// </summary>
    public enum eDir_t
    {
        LeftRight = 0,
        LeftToRight = 0,
        LTR = 0,
        DIR_LTR = 0,
        RTL = 1,
        eRight = 1
    }
}
