using System;

namespace EZCommon
{
    /// <summary>
    /// A date a screen is working on (a picked or typed date).
    /// </summary>
    public class CDateTime
    {
        public DateTime dt { get; set; }

        /// <summary>
        /// Takes a date written as text; an unreadable one leaves the date as it was.
        /// </summary>
        public void SetDate(string sDate)
        {
            DateTime dtValue;
            if (DateTime.TryParse(sDate, out dtValue))
                dt = dtValue;
        }

        /// <summary>The day, without the time.</summary>
        public DateTime dtDate { get { return dt.Date; } }
    }
}
