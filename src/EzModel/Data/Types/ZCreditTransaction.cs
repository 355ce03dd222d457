namespace EzModel.Data.Types
{
    /// <summary>
    /// One transaction a ZCredit terminal cleared.
    /// </summary>
    public class ZCreditTransaction
    {
        public bool HasError { get; set; }
        public string ReferenceNumber { get; set; }
        public byte StatusCode { get; set; }
    }
}
