/*
 * Process-wide terminal number and password. InvoiceEngine compares a cleared transaction's
 * terminal with EzTerminalNumber.
 */
namespace EZBrain.CreditCard
{
    public static class EzCreditService
    {
        public static string EzTerminalNumber { get; set; }
        public static string EzTerminalPass { get; set; }
    }
}
