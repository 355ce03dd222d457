namespace EZCommon
{
    /// <summary>
    /// An option of a list: its key and text.
    /// </summary>
    public class CListItem
    {
        public string sKey { get; set; }
        public string sText { get; set; }
    }
}
