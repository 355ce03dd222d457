namespace EZCommon.Cache
{
    /// <summary>
    /// The business data the session keeps in memory, handed to the data classes with the
    /// database (CDBInterface).
    /// </summary>
    public class BCCache
    {
    }
}
