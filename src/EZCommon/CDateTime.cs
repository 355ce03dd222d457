using System;

namespace EZCommon
{
    /// <summary>
    /// A date a screen is working on (a picked or typed date).
    /// </summary>
    public class CDateTime
    {
        public DateTime dt { get; set; }
    }
}
