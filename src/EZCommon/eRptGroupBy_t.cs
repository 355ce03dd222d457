namespace EZCommon
{
    /// <summary>
    /// How the restaurant statistics report groups its lines.
    /// </summary>
    public enum eRptGroupBy_t
    {
        ByItem = 0,
        BySubDept = 1
    }
}
