/*
 * Declares no members, so any value comes from a cast or the default 0.
 */
namespace EZCommon
{
    public enum eExtraPriceListIncVat_e
    {

    }
}
