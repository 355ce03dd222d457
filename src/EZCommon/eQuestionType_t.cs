/*
 * Three members: Info is 0, Option is 1 and YesNo is 2.
 */
namespace EZCommon
{
    public enum eQuestionType_t
    {
        Info,
        Option,
        YesNo
    }
}
