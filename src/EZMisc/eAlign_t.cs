namespace EZMisc
{
    /// <summary>
    /// Which side of the receipt a line keeps to.
    /// </summary>
    public enum eAlign_t
    {
        Left = 0,
        Right = 1
    }
}
