/*
 * Declares one named choice, Default, whose value is 0.
 */
namespace EZCommon
{
    public enum eTrackSaparator_e
    {
        Default
    }
}
