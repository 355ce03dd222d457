namespace EZMisc
{
    /// <summary>
    /// How the receipt printer cuts the paper: Feed, after feeding the last lines out.
    /// </summary>
    public enum eCutPaper_t
    {
        Feed = 0
    }
}
