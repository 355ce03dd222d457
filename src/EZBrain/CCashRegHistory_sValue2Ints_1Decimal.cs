namespace EZBrain
{
    /// <summary>
    /// A cash-register history line whose value holds two numbers and an amount.
    /// </summary>
    public class CCashRegHistory_sValue2Ints_1Decimal : CCashRegHistory
    {
        public eCashRegHistory_ActionType_t _eActionType { get; set; }
    }
}
