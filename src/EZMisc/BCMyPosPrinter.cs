using EZResMgr;

namespace EZMisc
{
    /// <summary>
    /// A receipt (POS) printer: claimed by name, then printed line by line, fed, cut and released.
    /// EZResMgr.CPosPrnProcs.GetPosPrinter gives the one the settings name.
    /// </summary>
    public abstract class BCMyPosPrinter
    {
        /// <summary>
        /// Takes the printer for this job: sPrinterName, the OPOS character set or the ePOS page
        /// width, a timeout. False when the printer can't be had.
        /// </summary>
        public abstract bool Claim(string sPrinterName, int iCharSetOrPageWidth, int iTimeout);
        public abstract int iRecLineChars();
        public abstract void PrintLine(CPosPrintLine line);
        public abstract void FeedLines(int iLines);
        public abstract void CutPaper(eCutPaper_t eCut);
        /// <summary>Kicks the cash drawer hung on the printer.</summary>
        public abstract void OpenDrawer();
        public abstract void Release();
    }
}
