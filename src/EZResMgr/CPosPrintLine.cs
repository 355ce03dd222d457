using EZCommon;
using EZMisc;

namespace EZResMgr
{
    /// <summary>
    /// One line for the receipt printer: sText as it is, else sDesc (Text) or sDesc with sDesc2 at
    /// the other end of the line (Float), iLineChars characters wide.
    /// </summary>
    public class CPosPrintLine
    {
        public int iLineChars { get; private set; }
        public eLineType_t eLineType { get; set; }
        public string sText { get; set; }
        public string sDesc { get; set; }
        public string sDesc2 { get; set; }
        public eAlign_t eAlign { get; set; }
        public bool bBold { get; set; }
        public ePosPrinterFontSize_t eFontSize { get; set; }

        public CPosPrintLine(int a_iLineChars)
        {
            iLineChars = a_iLineChars;
        }
    }
}
