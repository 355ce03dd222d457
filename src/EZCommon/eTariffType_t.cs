/*
 * Declares one named choice, per_night, whose value is 0.
 */
namespace EZCommon
{
    public enum eTariffType_t
    {
        per_night
    }
}
