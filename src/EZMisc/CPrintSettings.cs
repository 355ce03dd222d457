using EZCommon;
using System;
using EZdb;

namespace EZMisc
{
    /// <summary>
    /// The receipt printer's settings, from the item's parameters, else the global ones:
    /// ePosPrinter (default EpsonEpos), sPosPrinterName, iCharSet_OposOnly (default 0),
    /// iPageWidth_EposOnly (default 42 characters); bPosPrint_<slip type> (default True) says
    /// whether a kind of slip goes to the receipt printer.
    /// </summary>
    public class CPrintSettings
    {
        private Func<string, string, string> _param;
        public ePosPrinter_t ePosPrinter { get; private set; }
        public string sPosPrinterName { get; private set; }
        public int iCharSet_OposOnly { get; private set; }
        public int iPageWidth_EposOnly { get; private set; }

        /// <summary>The station has a receipt printer (its name is set).</summary>
        public bool bPosPrinter { get { return sPosPrinterName != ""; } }

        /// <summary>
        /// The kind of slip is printed on the receipt printer.
        /// </summary>
        public bool bPosPrint(ePrnSlipType_t ePrnSlipType)
        {
            return bPosPrinter && _param("bPosPrint_" + ePrnSlipType, true.ToString()) == true.ToString();
        }

        public CPrintSettings(CMdb a_mdb, short a_iItemId)
        {
            Func<string, string, string> param = _param = (sName, sDefault) =>
            {
                string s = a_mdb.GetParam(a_iItemId, sName);
                if (s == "")
                    s = a_mdb.GetParam(sName);
                return s == "" ? sDefault : s;
            };
            ePosPrinter = (ePosPrinter_t)Enum.Parse(typeof(ePosPrinter_t), param("ePosPrinter", "EpsonEpos"));
            sPosPrinterName = param("sPosPrinterName", "");
            iCharSet_OposOnly = Convert.ToInt32(param("iCharSet_OposOnly", "0"));
            iPageWidth_EposOnly = Convert.ToInt32(param("iPageWidth_EposOnly", "42"));
        }
    }
}
