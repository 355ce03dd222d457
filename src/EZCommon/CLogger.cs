using System;
using System.IO;

namespace EZCommon
{
    /// <summary>
    /// The program's log: one line per error or event in GarveZo.log beside the program.
    /// </summary>
    public static class CLogger
    {
        private static string sLogFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GarveZo.log");

        public static void LogErr(string sWhere, Exception e)
        {
            Log(sWhere + ": " + e);
        }

        public static void LogErr(string sWhere)
        {
            Log(sWhere);
        }

        public static void Log(string sText)
        {
            try
            {
                File.AppendAllText(sLogFile, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + sText + Environment.NewLine);
            }
            catch { }
        }
    }
}
