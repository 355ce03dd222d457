namespace EZBrain
{
    /// <summary>
    /// What a cash-register history line records. Names of the same action share a value.
    /// </summary>
    public enum eCashRegHistory_ActionType_t
    {
        Unknown = 0,
        Z = 1,
        ActionRptZ = 1,
        EOD = 2,
        ActionPaidOut = 2,
        Close = 3
    }
}
