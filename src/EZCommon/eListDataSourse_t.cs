/*
 * One member, external, with the value 0.
 */
namespace EZCommon
{
    public enum eListDataSourse_t
    {
        external
    }
}
