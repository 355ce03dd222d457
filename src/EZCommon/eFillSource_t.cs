namespace EZCommon
{
    /// <summary>
    /// Which order lines an income report takes: 1 room lines, 2 extras; Both all of them.
    /// </summary>
    public enum eFillSource_t
    {
        Both = 3
    }
}
