using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;

namespace GarveZo
{
    /// <summary>
    /// The start: GarveZo.exe Screen [numbers]. Opens the database and the session named in
    /// GarveZo.exe.config and runs the screen.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            CMdb mdb;
            CInfoToken token = Start(ConfigurationManager.AppSettings, out mdb);
            Application.Run(Screen(args, token, mdb));
        }

        /// <summary>
        /// Opens (or creates) the configured database and builds the session's token.
        /// </summary>
        public static CInfoToken Start(NameValueCollection settings, out CMdb mdb)
        {
            // The program ran on Israeli Windows: the screens build and read dates day first
            // ("01/" + month + "/" + year), so the regional settings are Israel's.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("he-IL");
            string sBase = AppDomain.CurrentDomain.BaseDirectory;
            string sDataDir = Path.Combine(sBase, settings["DataDir"]);
            Directory.CreateDirectory(sDataDir);
            mdb = new CMdb(Path.Combine(sBase, settings["DbFile"]), Path.Combine(sBase, "Db"));
            return new CInfoToken(mdb, Convert.ToInt16(settings["ItemId"]), Convert.ToInt32(settings["ClerkId"]),
                (eLang_t)Enum.Parse(typeof(eLang_t), settings["Lang"]), AppMode.Local,
                Path.Combine(sBase, settings["HtmlDir"]), sDataDir);
        }

        /// <summary>
        /// The screen named by args[0], given the numbers that follow.
        /// </summary>
        public static Form Screen(string[] args, CInfoToken token, CMdb mdb)
        {
            switch (args.Length > 0 ? args[0] : "")
            {
                case "ExpensesTypes":
                    return new Forms.ExpensesTypes(token, mdb);
                case "frmExpenses":
                    return new Forms.frmExpenses(token, mdb);
                default:
                    throw new ArgumentException("Usage: GarveZo.exe Screen [numbers]");
            }
        }
    }
}
