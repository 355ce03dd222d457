namespace EZCommon
{
    /// <summary>
    /// Text direction. Names of the same direction share a value.
    /// </summary>
    public enum eDir_t
    {
        DIR_LTR = 0,
        LTR = 0,
        LeftRight = 0,
        LeftToRight = 0,
        RTL = 1,
        eRight = 1
    }
}
