namespace EZMiscForms
{
    /// <summary>
    /// Which payment lines a report takes by where they were taken. Names of the same choice share
    /// a value.
    /// </summary>
    public enum eLocation_t
    {
        Indifferent = 0,
        All = 0,
        Site = 1,
        OtherItem = 1,
        HeadOffice = 2
    }
}
