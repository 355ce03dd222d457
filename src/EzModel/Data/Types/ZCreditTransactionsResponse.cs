using System.Collections.Generic;

namespace EzModel.Data.Types
{
    /// <summary>
    /// The terminal's answer to a ZCreditTransactionsRequest.
    /// </summary>
    public class ZCreditTransactionsResponse
    {
        public bool HasError { get; set; }
        public List<ZCreditTransaction> Transactions { get; set; }
    }
}
