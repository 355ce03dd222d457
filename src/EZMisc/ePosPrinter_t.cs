namespace EZMisc
{
    /// <summary>
    /// The kind of the receipt printer: OpenPrinter an OPOS printer (a character set, reversed
    /// Hebrew), EpsonEpos an Epson ePOS printer (a page width).
    /// </summary>
    public enum ePosPrinter_t
    {
        OpenPrinter = 1,
        EpsonEpos = 2
    }
}
