namespace EZCommon
{
    /// <summary>
    /// The data access handed to the business classes (EZdb.CDBInterface is the one in use).
    /// </summary>
    public class BCDBInterface
    {
    }
}
