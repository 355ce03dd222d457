/*
 * Names the cash-register form layouts; TouchButtons is the only one.
 */
namespace EZResMgr.Forms
{
    public enum eCashRegisterForm_t
    {
        TouchButtons
    }
}
