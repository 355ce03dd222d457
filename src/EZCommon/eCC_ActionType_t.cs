/*
 * Seven members numbered 0 to 6 in the order declared.
 */
namespace EZCommon
{
    public enum eCC_ActionType_t
    {
        CancelLastTransaction,
        Clear,
        ClearFake,
        GetToken,
        Goodwill,
        NoClear,
        Regular
    }
}
