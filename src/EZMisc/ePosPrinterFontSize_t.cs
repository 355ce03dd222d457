namespace EZMisc
{
    /// <summary>
    /// The receipt printer's fonts: Font10x14 the large one (titles), Font7x9 the small one (tables).
    /// </summary>
    public enum ePosPrinterFontSize_t
    {
        Font10x14 = 0,
        Font7x9 = 1
    }
}
