namespace EZCommon
{
    /// <summary>
    /// The kind of a payment line (InvoiceTender.iTenderId): 1 cash, 2 cheque, 3 credit card,
    /// 4 bank transfer, 5 voucher; 10 coupons and 11 meal allowance as in eRefType_t. Names of the
    /// same kind share a value.
    /// </summary>
    public enum eTenderType_t
    {
        Cash = 1,
        Check = 2,
        Credit = 3,
        eCredit = 3,
        CreditCard = 3,
        Transfer = 4,
        Voucher = 5,
        eTenderReceipt = 5,
        CheckTakanta = 6,
        Itura = 7,
        DebitCard = 8,
        _ACHDebitCard = 9,
        OtherTender = 12
    }
}
