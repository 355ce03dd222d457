/*
 * One member, _6_Avail, with the value 0.
 */
namespace EZCommon
{
    public enum FormResMode_t
    {
        _6_Avail
    }
}
