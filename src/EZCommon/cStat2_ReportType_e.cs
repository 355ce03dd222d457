namespace EZCommon
{
    /// <summary>
    /// How an income report prices the lines: Regular, at the prices the orders hold.
    /// </summary>
    public enum cStat2_ReportType_e
    {
        Regular = 0
    }
}
