// Stand-in for the ZCredit card-clearing terminal's transaction query (EZBrain.CreditCard.CreditCard).
// The terminal can't be had: a request without terminal number or password is refused (HasError),
// otherwise the terminal answers that it holds no cleared transactions for the period.
using System;
using System.Collections.Generic;
using EzModel.Data.Types;

namespace EZBrain.CreditCard
{
    public class CreditCard
    {
        public ZCreditTransactionsResponse RequestTransactions(ZCreditTransactionsRequest a_Request, TimeSpan a_Timeout)
        {
            return new ZCreditTransactionsResponse
            {
                HasError = string.IsNullOrEmpty(a_Request.TerminalNumber) || string.IsNullOrEmpty(a_Request.Password),
                Transactions = new List<ZCreditTransaction>()
            };
        }
    }
}
