namespace EzModel.Data.Entity
{
    /// <summary>
    /// A receipt of the client: its amount and whether it is active.
    /// </summary>
    public class Reciept
    {
        public bool Active { get; set; }
        public decimal Amount { get; set; }
    }
}
