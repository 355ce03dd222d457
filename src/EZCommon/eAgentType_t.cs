/*
 * Three members numbered 0 to 2 in the order declared.
 */
namespace EZCommon
{
    public enum eAgentType_t
    {
        Casino,
        OwnerCommission,
        OwnerFix
    }
}
