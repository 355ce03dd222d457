/*
 * Two members: FreeInvoice is 0 and SalesHotelCS is 1.
 */
namespace EZCommon
{
    public enum eAttribution_t
    {
        FreeInvoice,
        SalesHotelCS
    }
}
