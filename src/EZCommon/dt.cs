using System;

namespace EZCommon
{
    /// <summary>
    /// The program's clock.
    /// </summary>
    public static class dt
    {
        public static DateTime Now()
        {
            return DateTime.Now;
        }
    }
}
