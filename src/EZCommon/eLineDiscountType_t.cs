/*
 * Seven members numbered 0 to 6; Amount and byAmount are distinct values.
 */
namespace EZCommon
{
    public enum eLineDiscountType_t
    {
        Amount,
        byAmount,
        eLineDiscount_Amount,
        eLineDiscount_Percent,
        ItemPrice,
        Percent,
        TotalPrice
    }
}
