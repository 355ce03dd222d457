using System;
using System.IO;

namespace EZCommon
{
    /// <summary>
    /// The program's error log: one line per error in GarveZo.log beside the program.
    /// </summary>
    public static class CLogger
    {
        public static string sLogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarveZo.log");

        public static void LogErr(string sWhere, Exception e)
        {
            try
            {
                File.AppendAllText(sLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sWhere + ": " + e + Environment.NewLine);
            }
            catch { }
        }
    }
}
