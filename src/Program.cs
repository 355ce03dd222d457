using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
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
            // The screens' events to their host (show a deposit slip, a report, print a document)
            // are logged: no host screen is in the files.
            token.GeneralEvent.Raised += (sEvent, sParams) => CLogger.Log("GeneralEvent " + sEvent + " " + sParams);
            // Shown modal, as the screens are dialogs that close by setting DialogResult.
            Screen(args, token, mdb).ShowDialog();
            mdb.Close();
        }

        /// <summary>
        /// Opens (or creates) the configured database and builds the session's token.
        /// </summary>
        public static CInfoToken Start(NameValueCollection settings, out CMdb mdb)
        {
            // The regional settings the screens were written for: they build and read dates day
            // first ("01/" + month + "/" + year).
            Thread.CurrentThread.CurrentCulture = new CultureInfo(settings["Culture"]);
            string sBase = AppDomain.CurrentDomain.BaseDirectory;
            string sDataDir = Path.Combine(sBase, settings["DataDir"]) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(sDataDir);
            mdb = new CMdb(Path.Combine(sBase, settings["DbFile"]), Path.Combine(sBase, "Db"));
            // The banks' rate feeds are local files (automatic rates).
            EZMiscForms.CBankIsraelRates.sFeedFile = settings["BankIsraelRatesFile"] == null ? null : Path.Combine(sBase, settings["BankIsraelRatesFile"]);
            EZMiscForms.CBankITurkish.sFeedFile = settings["TurkishBankRatesFile"] == null ? null : Path.Combine(sBase, settings["TurkishBankRatesFile"]);
            EZBrain.CreditCard.ZCreditTerminal.sJournal = Path.Combine(sDataDir, settings["EZCreditJournal"] ?? "EZCredit.txt");
            CInfoToken token = new CInfoToken(mdb, Convert.ToInt16(settings["ItemId"]), Convert.ToInt32(settings["ClerkId"]),
                (eLang_t)Enum.Parse(typeof(eLang_t), settings["Lang"]), AppMode.Local,
                Path.Combine(sBase, settings["HtmlDir"]), sDataDir);
            // The station's card terminal and its password: the item's parameters, as the Z report reads them.
            EZBrain.CreditCard.EzCreditService.EzTerminalNumber = mdb.GetParam(token.iItemId, eParam.sEZCredit_TermId.ToString());
            EZBrain.CreditCard.EzCreditService.EzTerminalPass = mdb.GetParam(token.iItemId, eParam.sEZCredit_TermPwd.ToString());
            // The host opens the cash drawer the screens ask for (the one on the receipt printer).
            CMdb mdbDrawer = mdb;
            token.GeneralEvent.Raised += (sEvent, sParams) =>
            {
                if (sEvent == "OpenDrawer")
                    EZResMgr.MyClasses.CPrintingProcs.OpenDrawer(token, mdbDrawer);
            };
            return token;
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
                case "KupaRpt_Create":
                    return new Forms.KupaRpt_Create(token, mdb);
                case "HashExport_Settings":
                    return new Forms.HashExport_Settings(token, mdb);
                case "frmHashExport_AccClient":
                    return new Forms.frmHashExport_AccClient(token, mdb);
                case "BillsRpt":
                    return new Reports.BillsRpt(token, mdb);
                case "RptBySubItem":
                    {
                        // RptBySubItem [year month]: income and expenses per room for that month, else this month.
                        DateTime dtStart = args.Length > 2 ? new DateTime(Convert.ToInt32(args[1]), Convert.ToInt32(args[2]), 1) : new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
                        string sMonth = CultureInfo.GetCultureInfo(token.eLang == eLang_t.Hebrew ? "he-IL" : "en-US").DateTimeFormat.GetMonthName(dtStart.Month);
                        return new Reports.RptBySubItem(token, mdb, "RptInExRoom", sMonth, dtStart.Year, dtStart, dtStart.AddMonths(1)) { bIsNotDialog = true };
                    }
                case "ClientOpenningCredit":
                    return new Forms.ClientOpenningCredit(token, mdb);
                case "Deposit_Create":
                    return new Forms.Deposit_Create(token, mdb);
                case "frmItemBarcodes":
                    return new Forms.frmItemBarcodes(token, mdb);
                case "JoinInvoiceOrder":
                    return new Forms.JoinInvoiceOrder(token, mdb,
                        args.Length > 1 ? (Forms.eAddDelete_e)Convert.ToInt32(args[1]) : Forms.eAddDelete_e.ADD);
                case "frmInvoice":
                    return Invoice(args, token, mdb);
                case "InvoiceJoinReciepts":
                    return new InvoiceJoinReciepts(token, mdb, args.Length > 1 ? Convert.ToInt32(args[1]) : 0);
                default:
                    throw new ArgumentException("Usage: GarveZo.exe Screen [numbers]");
            }
        }

        /// <summary>
        /// frmInvoice [word numbers]: a walk-in document, or the opening the word names (order,
        /// client, credit, service [cancel], coupon, new, deliveries, coupons, owners) for the
        /// numbers that follow.
        /// </summary>
        private static Form Invoice(string[] args, CInfoToken token, CMdb mdb)
        {
            string sWord = args.Length > 1 ? args[1] : "";
            List<int> lstNum = args.Skip(2).Where(s => s != "cancel").Select(s => Convert.ToInt32(s)).ToList();
            short iItemId = token.iItemId;
            eAttribution_t eAttribution = eAttribution_t.FreeInvoice;
            ArrayList lst = new ArrayList();
            switch (sWord)
            {
                case "order":
                    return new frmInvoice(true, token, mdb, iItemId, lstNum[0], eAttribution);
                case "client":
                    return new frmInvoice(true, token, mdb, false, iItemId, eAttribution) { iClientId = lstNum[0] };
                case "credit":
                    return new frmInvoice(true, token, mdb, false, iItemId, eAttribution) { iInvoiceCreditBasedOn = lstNum[0] };
                case "service":
                    return new frmInvoice(true, token, mdb, false, iItemId, eAttribution) { iServiceInvoiceBasedOn = lstNum[0], bCancelServiceInvoice = args.Contains("cancel") };
                case "coupon":
                    {
                        // The coupon type's name and value, as the pre-sale screen hands them on.
                        System.Data.DataRow dr = mdb.ds("SELECT sDesc, cCouponValue FROM CouponTypes WHERE iItemId = @p0 AND iCouponId = @p1", lstNum[0], lstNum[1]).Tables[0].Rows[0];
                        return new frmInvoice(true, token, mdb, iItemId, (short)lstNum[0], (short)lstNum[1], dr["sDesc"].ToString(), Convert.ToDecimal(dr["cCouponValue"]), eAttribution);
                    }
                case "new":
                    return new frmInvoice(true, token, mdb, iItemId, eFrmInvoice_OpenParamType_t.NewFromZero, null, lstNum[0], eAttribution);
                case "deliveries":
                    // The delivery notes of the invoicing item, for their client.
                    foreach (int iKey in lstNum)
                        lst.Add(new EZResMgr.CInvoiceOffLine(token, mdb) { iInvoiceInternalKey = iKey, iItemId = token.GetItem(iItemId).iInvoiceItemId });
                    return new frmInvoice(true, token, mdb, iItemId, eFrmInvoice_OpenParamType_t.Availability, lst,
                        Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iClientId), 0) FROM InvoiceHeader WHERE iItemId = @p0 AND iInvoiceInternalKey = @p1", token.GetItem(iItemId).iInvoiceItemId, lstNum[0])), eAttribution);
                case "coupons":
                    // The coupons that paid these reservation lines, for their coupon company.
                    foreach (int iTblLineId in lstNum)
                        lst.Add(CouponLine(mdb, iItemId, iTblLineId));
                    return new frmInvoice(true, token, mdb, iItemId, eFrmInvoice_OpenParamType_t.TableReg, lst,
                        Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iCouponCompanyId), 0) FROM CouponTypes WHERE iItemId = @p0 AND iCouponId = @p1", iItemId, ((EZBrain.Coupon.CCouponInvoiceLine)lst[0]).iCouponId)), eAttribution);
                case "owners":
                    // The unbilled monthly charges of the orders' extras, for the first order's client.
                    foreach (int iOrderId in lstNum)
                        foreach (System.Data.DataRow dr in mdb.ds("SELECT M.iRefId, M.iPaymentIndex, M.cAmount, A.iExtraId, A.sDesc FROM ResMonthlyPayments M JOIN Adds A ON A.iItemId = M.iItemId AND A.iLineId = M.iRefId" +
                            " WHERE M.iItemId = @p0 AND M.iOrderId = @p1 AND M.iRefType = 2 AND ifnull(M.iInvoiceInternalKey, 0) = 0 ORDER BY M.iRefId, M.iPaymentIndex", iItemId, iOrderId).Tables[0].Rows)
                            lst.Add(new CPropertyOwner_ForInvoice_Line { iItemId = iItemId, iOrderId = iOrderId, eRefType = eRefType_t.RecurringExtraCharge, iRefId = Convert.ToInt32(dr["iRefId"]),
                                iRefId2 = Convert.ToInt32(dr["iPaymentIndex"]), iItemInternalKey = Convert.ToInt32(dr["iExtraId"]), cValue = Convert.ToDecimal(dr["cAmount"]), sDesc = dr["sDesc"].ToString() });
                    return new frmInvoice(true, token, mdb, iItemId, eFrmInvoice_OpenParamType_t.Administration, lst,
                        Convert.ToInt32(mdb.Scalar("SELECT ifnull(max(iClientId), 0) FROM Orders WHERE iItemId = @p0 AND iOrderId = @p1", iItemId, lstNum[0])), eAttribution);
                default:
                    return new frmInvoice(true, token, mdb, false, iItemId, eAttribution);
            }
        }

        /// <summary>
        /// The coupon that paid a reservation line (ResCoupons), as the coupon list hands it to the screen.
        /// </summary>
        private static EZBrain.Coupon.CCouponInvoiceLine CouponLine(CMdb mdb, short iItemId, int iTblLineId)
        {
            System.Data.DataRow dr = mdb.ds("SELECT C.*, R.iSubItemId, ifnull(R.iRoomId, 0) AS iRoomId FROM ResCoupons C JOIN Reservations R ON R.iItemId = C.iItemId AND R.iLineId = C.iTblLineId" +
                " WHERE C.iItemId = @p0 AND C.iTblLineId = @p1", iItemId, iTblLineId).Tables[0].Rows[0];
            return new EZBrain.Coupon.CCouponInvoiceLine
            {
                iItemId = iItemId, iTblLineId = iTblLineId, iBaseDocId = Convert.ToInt32(dr["iOrderId"]), eBaseDocType = eTaxBaseDocType_t.eTaxBase_BuildFromReservation,
                iCouponItemId = Convert.ToInt16(dr["iCouponItemId"]), iCouponId = Convert.ToInt32(dr["iCouponId"]), sCouponNumber = dr["sCouponNumber"].ToString(),
                iQty = Convert.ToInt32(dr["iQty"]), cValue = Convert.ToDecimal(dr["cValue"]), iCouponType = 1,
                iSubItemId = Convert.ToInt32(dr["iSubItemId"]), iRoomId = Convert.ToInt16(dr["iRoomId"])
            };
        }
    }
}
