namespace EZCommon
{
    /// <summary>
    /// Date helper of the screens' date pickers.
    /// </summary>
    public class CDateTime
    {
    }
}
