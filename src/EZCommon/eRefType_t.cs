namespace EZCommon
{
    /// <summary>
    /// What a line refers to; the payment kinds share the tender ids (3 credit card).
    /// </summary>
    public enum eRefType_t
    {
        Undefined = 0,
        CreditCard = 3,
        Coupons = 6,
        MimushRes = 7,
        MimushResLink = 8,
        MimushAddLink = 9
    }
}
