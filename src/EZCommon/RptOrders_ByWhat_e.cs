namespace EZCommon
{
    /// <summary>
    /// What dates an orders report goes by: 0 the orders' stay (start date), Receipt the day the
    /// order was taken (its creation date).
    /// </summary>
    public enum RptOrders_ByWhat_e
    {
        Receipt = 1
    }
}
