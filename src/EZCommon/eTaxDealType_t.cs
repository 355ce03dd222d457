/*
 * Declares nine named deal kinds, numbered in order from 0 through 8.
 */
namespace EZCommon
{
    public enum eTaxDealType_t
    {
        _COUPON,
        _SERVICE,
        Commission,
        eTaxDealType_Customer,
        GoodsTransfer,
        International,
        rev_res_daily,
        Sale,
        Zero
    }
}
