using System;

namespace EZCommon
{
    /// <summary>
    /// The time the program works by.
    /// </summary>
    public static class dt
    {
        public static DateTime Now()
        {
            return DateTime.Now;
        }
    }
}
