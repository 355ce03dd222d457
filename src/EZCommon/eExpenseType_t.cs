namespace EZCommon
{
    /// <summary>
    /// Kind of an expense type: the whole amount, a part of it, or depreciated over years.
    /// ExpensesTypes.cs names them Full/Partial/Depreciation, CExpense.cs refund/deduction/depreciation.
    /// </summary>
    public enum eExpenseType_t
    {
        Full = 0,
        refund = 0,
        Partial = 1,
        deduction = 1,
        Depreciation = 2,
        depreciation = 2
    }
}
