/*
 * Two members: RegPayment is 0 and Regular is 1.
 */
namespace EZCommon
{
    public enum eCC_PaymentType_t
    {
        RegPayment,
        Regular
    }
}
