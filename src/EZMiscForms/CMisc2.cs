namespace EZMiscForms
{
    /// <summary>
    /// Printer settings of the program.
    /// </summary>
    public static class CMisc2
    {
        /// <summary>
        /// The printer the program's printouts go to; "" is the system's default.
        /// </summary>
        public static string sDefaultPrinter { get; private set; } = "";

        public static void SetDefaultPrinter(string sPrinterName)
        {
            sDefaultPrinter = sPrinterName ?? "";
        }
    }
}
