namespace EZCommon
{
    /// <summary>
    /// How a receipt line is laid out: Text one text (sDesc), Float a label with its value at the
    /// other end of the line (sDesc, sDesc2).
    /// </summary>
    public enum eLineType_t
    {
        Text = 0,
        Float = 1
    }
}
