using EZdb;

namespace EZCommon
{
    /// <summary>
    /// The data access the business classes are handed: the installation's database.
    /// </summary>
    public class BCDBInterface
    {
        public CMdb mdb { get; protected set; }
    }
}
