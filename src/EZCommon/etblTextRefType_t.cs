namespace EZCommon
{
    /// <summary>
    /// What a remark (tblRemarks) belongs to. Names of the same kind share a value: the remark
    /// dialog names an expense's remark Expense, CExpenseLine stores it as invoiceexpenses.
    /// </summary>
    public enum etblTextRefType_t
    {
        Expense = 1,
        invoiceexpenses = 1
    }
}
