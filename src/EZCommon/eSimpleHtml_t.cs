/*
 * Declares one named choice, FixTableHeader, whose value is 0.
 */
namespace EZCommon
{
    public enum eSimpleHtml_t
    {
        FixTableHeader
    }
}
