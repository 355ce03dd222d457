/*
 * One member, FC, with the value 0.
 */
namespace EZCommon
{
    public enum eCC_t
    {
        FC
    }
}
