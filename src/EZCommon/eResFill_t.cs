/*
 * Declares two named choices, Complete and Full, valued 0 and 1.
 */
namespace EZCommon
{
    public enum eResFill_t
    {
        Complete,
        Full
    }
}
