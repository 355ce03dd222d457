namespace EZCommon
{
    /// <summary>
    /// What a line refers to; the payment kinds share the tender ids (3 credit card, 10 coupons,
    /// 11 meal allowance: CData and CRptZ2 name tenders 10 and 11 so).
    /// </summary>
    public enum eRefType_t
    {
        Undefined = 0,
        CreditCard = 3,
        Coupons = 10,
        MimushRes = 11,
        MimushResLink = 12,
        MimushAddLink = 13
    }
}
