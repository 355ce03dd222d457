namespace EzModel.Data.Types
{
    /// <summary>
    /// A request for the transactions a ZCredit terminal cleared between two times.
    /// </summary>
    public class ZCreditTransactionsRequest
    {
        public string TerminalNumber { get; set; }
        public string Password { get; set; }
        public string FromDate { get; set; }
        public string ToDate { get; set; }
        public string SearchType { get; set; }
        public bool IncludeJ5 { get; set; }
    }
}
