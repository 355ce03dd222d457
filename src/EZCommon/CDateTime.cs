using System;

namespace EZCommon
{
    /// <summary>
    /// A date a screen is working on (a picked or typed date).
    /// </summary>
    public class CDateTime
    {
        public DateTime dt { get; set; }
        public void SetDate(string p0)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public DateTime dtDate { get; set; }
    }
}
