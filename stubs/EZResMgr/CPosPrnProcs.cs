// Stand-in for the POS receipt printer (OPOS "OpenPrinter" and Epson ePOS drivers): whichever kind
// the settings name, the receipt is written as text to PosPrinter.txt in the data folder
// (token.sDataDir), each job appended after a line of '=' with the printer's name. The cash drawer
// hung on the printer writes a line "[cash drawer opened]" when it is kicked.
using System;
using System.IO;
using System.Text;
using EZCommon;
using EZdb;
using EZMisc;

namespace EZResMgr
{
    public static class CPosPrnProcs
    {
        /// <summary>
        /// The receipt printer of the settings. The text file keeps the text in reading order, so
        /// bHeb comes back true (no reversing); bEditing false.
        /// </summary>
        public static BCMyPosPrinter GetPosPrinter(CInfoToken a_Token, CMdb a_mdb, ref bool bEditing, ref bool bHeb)
        {
            bEditing = false;
            bHeb = true;
            return new CTextFilePosPrinter(Path.Combine(a_Token.sDataDir, "PosPrinter.txt"), a_Token.PrintSettings.ePosPrinter);
        }
    }

    public class CTextFilePosPrinter : BCMyPosPrinter
    {
        private string _sFile;
        private ePosPrinter_t _eKind;
        private int _iLineChars = 42;
        private StringBuilder _sb;

        public CTextFilePosPrinter(string a_sFile, ePosPrinter_t a_eKind)
        {
            _sFile = a_sFile;
            _eKind = a_eKind;
        }

        public override bool Claim(string sPrinterName, int iCharSetOrPageWidth, int iTimeout)
        {
            if (_eKind == ePosPrinter_t.EpsonEpos && iCharSetOrPageWidth > 0)
                _iLineChars = iCharSetOrPageWidth;
            _sb = new StringBuilder();
            _sb.AppendLine(new string('=', _iLineChars) + " " + _eKind + " " + sPrinterName);
            return true;
        }

        public override int iRecLineChars()
        {
            return _iLineChars;
        }

        public override void PrintLine(EZResMgr.CPosPrintLine line)
        {
            string s;
            if (!string.IsNullOrEmpty(line.sText))
                s = line.sText;
            else if (line.eLineType == eLineType_t.Float)
                s = (line.sDesc ?? "") + new string(' ', Math.Max(1, line.iLineChars - (line.sDesc ?? "").Length - (line.sDesc2 ?? "").Length)) + line.sDesc2;
            else
                s = line.sDesc ?? "";
            if (line.eAlign == eAlign_t.Right && s.Length < line.iLineChars)
                s = s.PadLeft(line.iLineChars);
            _sb.AppendLine(s);
        }

        public override void FeedLines(int iLines)
        {
            for (int i = 0; i < iLines; i++)
                _sb.AppendLine();
        }

        public override void CutPaper(eCutPaper_t eCut)
        {
            _sb.AppendLine(new string('-', _iLineChars) + " cut");
        }

        public override void OpenDrawer()
        {
            _sb.AppendLine("[cash drawer opened]");
        }

        public override void Release()
        {
            if (_sb != null)
                File.AppendAllText(_sFile, _sb.ToString(), Encoding.UTF8);
            _sb = null;
        }
    }
}
