/*
 * Drives an invoice entry form whose screen is an HTML page hosted in a WebBrowser control, with
 * page events routed back into this object through window.external. Each constructor stores the
 * session token and database, builds a database interface and, where needed, a web service, then
 * picks one invoice implementation: demo, offline for batch processing, or online with a web
 * service attached. Constructors also set the order, item and attribution context in the shared
 * globals and parameter objects, and create two credit-card collections according to the item's
 * license flags. On Load the HTML template is rewritten and shown, the saved window size and
 * position are restored, and the title is translated. The caller reads the outcome through the
 * RetVal properties after the form closes.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using EZCommon;
using EZMisc;
using EZdb;
using EZResMgr;
using EZMiscForms;
using EZBrain;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Collections.Generic;

namespace GarveZo
{
	[PermissionSet(SecurityAction.Demand, Name="FullTrust")]
	[ComVisible(true)]
	public partial class frmInvoice : Form,EZBrain.Invoice.InvoiceUser
	{
        #region Instance

        /// <summary>
        /// True when the form was opened as a dialog; every constructor sets it first, before
        /// InitializeComponent runs.
        /// </summary>
        private bool _bIsDialog = false;
        /// <summary>
        /// Set only by the OpenAction constructor, where its value decides which list argument is
        /// kept and which invoice type is preset.
        /// </summary>
        private EZCommon.eFrmInvoice_OpenParamType_t _eFrmInvoice_LoadingType;
        private EZMisc.CInfoToken _Token;
        private EZdb.CMdb _mdb;
        private EZdb.CDBInterface _DBInterface;
        private List<EzModel.Data.Entity.FrmInvoice_LineToLoad_Order> _lstOrderIds;
        /// <summary>
        /// Holds the order id, item id and client id shared by the form; constructors fill iOrderId
        /// and iResItemId before any invoice object reads them.
        /// </summary>
        private frmInvoice_Globals _GGlobals = new frmInvoice_Globals();
        private string _sHPNumber = "";
        private string _sInvoiceBusinessName = "";
        private EZdb.CClient _Client = null;
        private EZBrain.CClientLight _ResClient = null;
        private short _iHPItemId_when_NoMixItems;
        /// <summary>
        /// Public so callers can read or adjust parameters; every constructor writes eAttribution
        /// into it.
        /// </summary>
        public frmInvoiceParams _Params = new frmInvoiceParams();
        /// <summary>
        /// The working invoice; every constructor assigns it, so members such as InvoiceType can
        /// dereference it without a null check once construction has finished.
        /// </summary>
        private EZResMgr.BCInvoice _Invoice = null;
        private bool _bHasPrevReciepts;
        private System.Collections.ArrayList _lstPrevReciepts;
        private string _InvoiceArea_0 = "";
        private string _InvoiceArea_1 = "";
        private string _InvoiceTenderArea = "";
        private string _PrevRecieptsArea = "";
        private string _DiscountArea = "";

        private bool _bDemoInvoice = false;
        private int _iReservationsLineId = 0;

        private EZBrain.RoomsBoard.CLstReservationLines _lstReservationLines = new EZBrain.RoomsBoard.CLstReservationLines();

        private bool _bForceBarcode = true;

        private EZCommon.eLang_t _eClientLang = EZCommon.eLang_t.eLang_HEB;

        private System.Collections.ArrayList _aItemsList;
        private List<EZdb.CSimpleItem> _lstItemsList = new List<EZdb.CSimpleItem>();

        /// <summary>
        /// Starts at -1, so the first increment yields 0.
        /// </summary>
        private int iLineCounter = -1;

        /// <summary>
        /// Starts true so the first drop-down change can be told apart from later ones.
        /// </summary>
        private bool bFirstTime_ddlChanged = true;

        /// <summary>
        /// Stays null unless the app runs as a local client or the online invoice path is taken.
        /// </summary>
        private EZdb.CWebService _Service = null;

        private int _iDefaultInvoiceType = 2;

        private int _iInvoiceCreditBasedOn = 0;
        private bool _bCancelServiceInvoice = false;
        private int _iServiceInvoiceBasedOn = 0;

        private EZResMgr.BCInvoice _Reciept = null;
        private bool _bInvoiceMerakezet = false;
        private bool _bPciSupport = false;
        private string _sTermId = "";
        private string _sTermPwd = "";
        private string _sRemark = "";
        private string _sLineDesc = "";
        private EZCommon.eBill_Type_t _eBillType;

        private System.Collections.ArrayList _lstRecieptClosingInvoices;
        private bool _bRecieptClosingInvoices;
        private decimal _cRecieptClosingInvoices;

        private short _iPreSaleCouponId;
        private short _iPreSaleCouponItemId;

        private decimal _cLineValue;
        #endregion
        #region Ret Vals

        private int _iRetVal_InvoiceInternalKey = 0;
        /// <summary>
        /// Read-only result for the caller; the backing field starts at 0 until a value is stored.
        /// </summary>
        public int iRetVal_InvoiceInternalKey
        {
            get
            {
                return _iRetVal_InvoiceInternalKey;
            }
        }
        private EZCommon.eInvoiceType_t _eRetVal_InvoiceType;
        public EZCommon.eInvoiceType_t eRetVal_InvoiceType
        {
            get
            {
                return _eRetVal_InvoiceType;
            }
        }
        private decimal _cRetVal_InvoiceAmount = (decimal)0;
        /// <summary>
        /// Read-only result amount for the caller, 0 until set.
        /// </summary>
        public decimal cRetVal_InvoiceAmount
        {
            get
            {
                return _cRetVal_InvoiceAmount;
            }
        }
        #endregion

        private List<EZBrain.Invoice.CInvoiceTenderLine> _lstCCClearsucceeded = new List<EZBrain.Invoice.CInvoiceTenderLine>();

        private bool _bInvoiceCreatedSuccess = false;
        private bool _bCloseAnyway = false;

        private bool _bNeedMakeReciept = false;

        private decimal _cNikuyMasBaMakor = 0;

        private bool _bIsManualInvoice = false;

        private bool _bFalseAlarm = false;

        /// <summary>
        /// Starts at -1, a value a real count cannot take.
        /// </summary>
        private int _iClientsCount = -1;

        private System.Collections.ArrayList _lstCouponsForInvoice;

        private System.Collections.ArrayList _lstDelivery;

        private frmInvoiceExt _Ext;

        private bool _bReceiptWithDetails;

        private bool _bPayThisMonthOnly;
        private bool _bPayThisAndNextMonth;
        private bool _bPayThisMonthOnly_IsSet = false;

        /// <summary>
        /// Starts one hour before construction, so the last credit-card processing time begins well
        /// in the past.
        /// </summary>
        private DateTime _dtLastInCCProcess = DateTime.Now.AddHours(-1);
        private System.Collections.ArrayList _lstMonthlyPropertyOwner_LinesForInvoice;

        public GarveZo.MyClasses.CGui_FrmInvoice FrmGui = null;
        private bool _bInCCProcess = false;

        /// <summary>
        /// Exposes the working invoice through its base type for users of the InvoiceUser
        /// interface.
        /// </summary>
        public EZBrain.Invoice.BCInvoiceBase Invoice
        {
            get { return (EZBrain.Invoice.BCInvoiceBase)_Invoice; }
        }
        /// <summary>
        /// Reads straight from _Invoice, which every constructor has already assigned.
        /// </summary>
        public EZCommon.eInvoiceType_t InvoiceType
        {
            get { return _Invoice.InvoiceType; }
        }
        /// <summary>
        /// Casts the token's dictionary, so it throws if that object is not a BCDictionary.
        /// </summary>
        public BCDictionary Dictionary
        {
            get { return (BCDictionary)_Token.Dictionary; }
        }

        /// <summary>
        /// Write-only and passed straight into the shared globals.
        /// </summary>
        public short iInvoiceItemId
        {
            set { _GGlobals.iInvoiceItemId = value; }
        }

        private EZBrain.CreditCard.CreditCards _ResCards = null;
        private EZBrain.CreditCard.CreditCards _Cards = null;

        /// <summary>
        /// Gives outside code the hosted browser control that renders the invoice page.
        /// </summary>
        public WebBrowser _webBrowser
        {
            get
            {
                return this.webBrowser1;
            }
        }

        bool _bTakeInAccountPrevOpenReciepts = false;

        private bool? __bPayingNoVatAgent_NeedAddVat;
        private int __iPayingNoVatAgent_LastOrderId;
        private bool? __bAssociation;
        private bool? __bPropertyManagement;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.WebBrowser webBrowser1;

        /// <summary>
        /// Builds a form with no order (order id 0); a demo flag selects CDemoInvoice ahead of the
        /// offline and online choices, and the invoice type is preset to AROCHA.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, bool a_bDemoInvoice, short a_iResItemId, EZCommon.eAttribution_t a_eAttribution)
		{
            _bIsDialog = a_bIsDialog;
            InitializeComponent();
            _bDemoInvoice = a_bDemoInvoice;

			_Token = a_Token;
			_mdb = a_mdb;

            // A local client gets a web service before _DBInterface is built, so the interface
            // talks through it; in other modes the interface receives null here.
            if (_Token.eAppMode == EZCommon.AppMode.Local_Client)
            {
                _Service = new CWebService(_Token);
            }

            _DBInterface = new CDBInterface(_mdb, _Service);
            _GGlobals.iOrderId = 0;
            _GGlobals.iResItemId = a_iResItemId;

            _Params.eAttribution = a_eAttribution;

            // The flag passed is true when the item's license type has the ResCalc bit set, for
            // example a license value containing that bit yields true and one without it yields
            // false.
            _ResCards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
            _Cards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
			
			if (_bDemoInvoice)
			{
                _Invoice = new EZResMgr.CDemoInvoice(_Token, _mdb);
			}
            else if (_Token.eAppMode == EZCommon.AppMode.Batch_Proccess)
            {
                _Invoice = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
            }
			else
			{
				_Invoice = new EZResMgr.CInvoiceOnLine(_Token, _mdb);

				// This creates a second service object for the online invoice; _DBInterface keeps
				// the value _Service had when it was built above.
				_Service = new CWebService(_Token);
				((CInvoiceOnLine)_Invoice).Service = _Service;
			}
   
			_Invoice.InvoiceType = EZCommon.eInvoiceType_t.AROCHA;
		}
		/// <summary>
		/// Opens the form for an existing order: the order id goes to both the globals and the
		/// invoice, and the invoice starts with an empty line list.
		/// </summary>
		public frmInvoice(bool a_bIsDialog, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, short a_iResItemId, int a_iOrderId, EZCommon.eAttribution_t a_eAttribution)
		{
            _bIsDialog = a_bIsDialog;
            // The start and end of construction are written through the error logger.
            EZCommon.CLogger.LogErr("frmInvoice_Constructor");
			InitializeComponent();
			
            _Token = a_Token;
            _mdb = a_mdb;

            if (_Token.eAppMode == EZCommon.AppMode.Local_Client)
            {
                _Service = new CWebService(_Token);
            }

            _DBInterface = new CDBInterface(_mdb, _Service);
            _GGlobals.iOrderId = a_iOrderId;
            _GGlobals.iResItemId = a_iResItemId;

            _Params.eAttribution = a_eAttribution;

			if (_Token.eAppMode == EZCommon.AppMode.Batch_Proccess)
			{
				_Invoice = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
			}
			else
			{
				_Invoice = new EZResMgr.CInvoiceOnLine(_Token, _mdb);

				_Service = new CWebService(_Token);
				((CInvoiceOnLine)_Invoice).Service = _Service;
			}

            _Invoice.InvoiceType = EZCommon.eInvoiceType_t.AROCHA;
			_Invoice.OrderId = a_iOrderId;
            _Invoice.iResItemId = a_iResItemId;
			_Invoice.lstInvoiceLines = new System.Collections.Generic.List<EZBrain.Invoice.CInvoiceLine>();

			_ResCards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
			_Cards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
            EZCommon.CLogger.LogErr("frmInvoice_Constructor END");
		  }
		/// <summary>
		/// Same setup as the order constructor; the call-center item, client and commission
		/// arguments are accepted with the same order and item setup.
		/// </summary>
		public frmInvoice(bool a_bIsDialog, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb,
			short a_iResItemId, int a_iOrderId, short a_iCallCntr_ItemId, int a_iCallCntr_ClientId, decimal a_cCallCntr_Commission, EZCommon.eAttribution_t a_eAttribution)
		{
            _bIsDialog = a_bIsDialog;
            EZCommon.CLogger.LogErr("frmInvoice_Constructor");
			InitializeComponent();
			
			_Token = a_Token;
			_mdb = a_mdb;

			if (_Token.eAppMode == EZCommon.AppMode.Local_Client)
			{
				_Service = new CWebService(_Token);
			}

			_DBInterface = new CDBInterface(_mdb, _Service);
			_GGlobals.iOrderId = a_iOrderId;
			_GGlobals.iResItemId = a_iResItemId;

            _Params.eAttribution = a_eAttribution;

			if (_Token.eAppMode == EZCommon.AppMode.Batch_Proccess)
			{
				_Invoice = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
			}
			else
			{
				_Invoice = new EZResMgr.CInvoiceOnLine(_Token, _mdb);

				_Service = new CWebService(_Token);
				((CInvoiceOnLine)_Invoice).Service = _Service;
			}

            _Invoice.InvoiceType = EZCommon.eInvoiceType_t.AROCHA;
			_Invoice.OrderId = a_iOrderId;
            _Invoice.iResItemId = a_iResItemId;
			_Invoice.lstInvoiceLines = new System.Collections.Generic.List<EZBrain.Invoice.CInvoiceLine>();

			_ResCards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
			_Cards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
            EZCommon.CLogger.LogErr("frmInvoice_Constructor END");
		}
		/// <summary>
		/// Order constructor that also honors the demo flag, which takes precedence over the batch
		/// and online choices.
		/// </summary>
		public frmInvoice(bool a_bIsDialog, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, 
			short a_iResItemId, int a_iOrderId, bool a_bDemoInvoice, EZCommon.eAttribution_t a_eAttribution)
		{
            _bIsDialog = a_bIsDialog;
			InitializeComponent();
			_bDemoInvoice = a_bDemoInvoice;
            _Token = a_Token;
			_mdb = a_mdb;
            if (_Token.eAppMode == EZCommon.AppMode.Local_Client)
            {
                _Service = new CWebService(_Token);
            }
			_DBInterface = new CDBInterface(_mdb, _Service);
			_GGlobals.iOrderId = a_iOrderId;
			_GGlobals.iResItemId = a_iResItemId;

            _Params.eAttribution = a_eAttribution;

			if (_bDemoInvoice)
			{
				_Invoice = new EZResMgr.CDemoInvoice(_Token, _mdb);
			}
			else if (_Token.eAppMode == EZCommon.AppMode.Batch_Proccess)
			{
				_Invoice = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
			}
			else
			{
				_Invoice = new EZResMgr.CInvoiceOnLine(_Token, _mdb);

				_Service = new CWebService(_Token);
				((CInvoiceOnLine)_Invoice).Service = _Service;
			}

            _Invoice.InvoiceType = EZCommon.eInvoiceType_t.AROCHA;
			_Invoice.OrderId = a_iOrderId;
            _Invoice.iResItemId = a_iResItemId;
			_Invoice.lstInvoiceLines = new System.Collections.Generic.List<EZBrain.Invoice.CInvoiceLine>();

			_ResCards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
			_Cards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
        }

        /// <summary>
        /// Opens a form for a pre-sale coupon: the coupon ids, line description and line value are
        /// stored for later use, and the order id is 0.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb,
			short a_iResItemId, short a_iPreSaleCouponItemId, short a_iPreSaleCouponId, string a_sLineDesc, decimal a_cLineValue, EZCommon.eAttribution_t a_eAttribution)
        {
            _bIsDialog = a_bIsDialog;
            InitializeComponent();
            _bDemoInvoice = false;

            _Token = a_Token;
            _mdb = a_mdb;

            if (_Token.eAppMode == EZCommon.AppMode.Local_Client)
            {
                _Service = new CWebService(_Token);
            }

            _DBInterface = new CDBInterface(_mdb, _Service);
            _GGlobals.iOrderId = 0;
            _GGlobals.iResItemId = a_iResItemId;
            
            _Params.eAttribution = a_eAttribution;

			if (_Token.eAppMode == EZCommon.AppMode.Batch_Proccess)
			{
				_Invoice = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
			}
			else
			{
				_Invoice = new EZResMgr.CInvoiceOnLine(_Token, _mdb);

				_Service = new CWebService(_Token);
				((CInvoiceOnLine)_Invoice).Service = _Service;
			}

			// This sets the item id on the invoice object created just above; the selection below
			// replaces that object and sets the item id again.
			_Invoice.iResItemId = _GGlobals.iResItemId;
			_iPreSaleCouponItemId = a_iPreSaleCouponItemId;
			_iPreSaleCouponId = a_iPreSaleCouponId;
            _sLineDesc = a_sLineDesc;
            _cLineValue = a_cLineValue;

			// _bDemoInvoice was set false at the start of this constructor, so only the offline or
			// online branch can run here.
			if (_bDemoInvoice)
			{
				_Invoice = new EZResMgr.CDemoInvoice(_Token, _mdb);
			}
			else if (_Token.eAppMode == EZCommon.AppMode.Batch_Proccess)
			{
				_Invoice = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
			}
			else
			{
				_Invoice = new EZResMgr.CInvoiceOnLine(_Token, _mdb);

				_Service = new CWebService(_Token);
				((CInvoiceOnLine)_Invoice).Service = _Service;
			}

			_Invoice.InvoiceType = EZCommon.eInvoiceType_t.AROCHA;
			_Invoice.OrderId = 0;
			_Invoice.iResItemId = a_iResItemId;
			_Invoice.lstInvoiceLines = new System.Collections.Generic.List<EZBrain.Invoice.CInvoiceLine>();

			_ResCards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
			_Cards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
        }

		public EZCommon.eBill_Type_t eBillType
		{
			set { _eBillType = value; }
		}
		public int iReservationsLineId
		{
			// Negative ids are stored as 0, for example -5 becomes 0 while 12 stays 12.
			set { _iReservationsLineId = (value < 0 ? 0 : value); }
		}

		public EZBrain.RoomsBoard.CLstReservationLines lstReservationLines
		{
			set { _lstReservationLines = value; }
		}
       
        public int iInvoiceCreditBasedOn
        {
            set { _iInvoiceCreditBasedOn = value; }
        }

		public int iServiceInvoiceBasedOn
		{
			set { _iServiceInvoiceBasedOn = value; }
		}

		public bool bCancelServiceInvoice
		{
			set { _bCancelServiceInvoice = value; }
		}

        /// <summary>
        /// Reads and writes the client id kept in the shared globals rather than a field of the
        /// form.
        /// </summary>
        public int iClientId
        {
            get { return _GGlobals.iClientId; }
            set { _GGlobals.iClientId = value; }
        }

        public List<EzModel.Data.Entity.FrmInvoice_LineToLoad_Order> lstOrderIds
        {
            set { _lstOrderIds = value; }
        }

        #region OpenAction
        /// <summary>
        /// Opens the form from another screen; the loading type decides what the list argument
        /// means and which invoice type is preset.
        /// </summary>
        public frmInvoice(bool a_bIsDialog, EZMisc.CInfoToken a_Token, EZdb.CMdb a_mdb, 
           short a_iItemId, EZCommon.eFrmInvoice_OpenParamType_t a_eFrmInvoice_LoadingType, System.Collections.ArrayList a_lst, int iClientId, EZCommon.eAttribution_t a_eAttribution)
		{
            _bIsDialog = a_bIsDialog;
            _eFrmInvoice_LoadingType = a_eFrmInvoice_LoadingType;
            InitializeComponent();
			_bDemoInvoice = false;
			
			_Token = a_Token;
			_mdb = a_mdb;

            if (_Token.eAppMode == EZCommon.AppMode.Local_Client)
            {
                _Service = new CWebService(_Token);
            }

            _DBInterface = new CDBInterface(_mdb, _Service);
			_GGlobals.iOrderId = 0;
			_GGlobals.iResItemId = a_iItemId;

            _Params.eAttribution = a_eAttribution;

			if (_Token.eAppMode == EZCommon.AppMode.Batch_Proccess)
			{
				_Invoice = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
			}
			else
			{
				_Invoice = new EZResMgr.CInvoiceOnLine(_Token, _mdb);

				_Service = new CWebService(_Token);
				((CInvoiceOnLine)_Invoice).Service = _Service;
			}

			// This second selection replaces the invoice created just above; since _bDemoInvoice
			// is false here, the result is again offline or online.
			if (_bDemoInvoice)
			{
				_Invoice = new EZResMgr.CDemoInvoice(_Token, _mdb);
			}
			else if (_Token.eAppMode == EZCommon.AppMode.Batch_Proccess)
			{
				_Invoice = new EZResMgr.CInvoiceOffLine(_Token, _mdb);
			}
			else
			{
				_Invoice = new EZResMgr.CInvoiceOnLine(_Token, _mdb);

				_Service = new CWebService(_Token);
				((CInvoiceOnLine)_Invoice).Service = _Service;
			}
            _Invoice.iResItemId = _GGlobals.iResItemId;
		    _GGlobals.iClientId = iClientId;
			
			_Invoice.OrderId = 0;
			_Invoice.iResItemId = a_iItemId;
			_Invoice.lstInvoiceLines = new System.Collections.Generic.List<EZBrain.Invoice.CInvoiceLine>();

			// Availability keeps the list as delivery lines and TableReg as coupons, both with a
			// CREDIT invoice; Administration keeps it as monthly property-owner lines without
			// setting a type; Itemmanagement sets Carzis and keeps no list; any other loading type
			// leaves the list unused.
			switch (_eFrmInvoice_LoadingType)
			{
                case EZCommon.eFrmInvoice_OpenParamType_t.Availability:
                    _Invoice.InvoiceType = EZCommon.eInvoiceType_t.CREDIT;
                    _lstDelivery = a_lst;
                    break;
                case EZCommon.eFrmInvoice_OpenParamType_t.TableReg:
                    _lstCouponsForInvoice = a_lst;
                    _Invoice.InvoiceType = EZCommon.eInvoiceType_t.CREDIT;
                    break;
                case EZCommon.eFrmInvoice_OpenParamType_t.Administration:
                    _lstMonthlyPropertyOwner_LinesForInvoice = a_lst;
					break;
                case EZCommon.eFrmInvoice_OpenParamType_t.Itemmanagement:
                    _Invoice.InvoiceType = EZCommon.eInvoiceType_t.Carzis;
                    break;
			}

			_ResCards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
			_Cards = new EZBrain.CreditCard.CreditCards((((int)_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_ResCalc) > 0));
		}
        #endregion

        #region Form Methods
        /// <summary>
        /// Loads the HTML template, adapts it and shows it, then restores the saved window geometry
        /// and translates the caption.
        /// </summary>
        private void frmInvoice_Load(object sender, System.EventArgs e)
		{
			// Makes this object the page's window.external, which is how the rewritten handler
			// calls in the template reach the methods of this form; the class is ComVisible for
			// this reason.
			webBrowser1.ObjectForScripting=this;
            EZCommon.CLogger.LogErr("frmInvoice_Load START");
			try
			{
				
				// Each Replace below is case-sensitive and changes every occurrence in the
				// template, so any text matching a pattern is rewritten too.
				string sBuf = CWasMisc.InnerHTML("Invoice.htm",_mdb,_Token, _Token.eLang);
				sBuf = sBuf.Replace("Images", _Token.sImagesDir);
				// Plain handler names in the template are prefixed with window.external so script
				// events call into this form instead of page functions.
				sBuf = sBuf.Replace("OnBlur", "window.external.OnBlur");
				sBuf = sBuf.Replace("bt_Click(", "window.external.bt_Click(");
				sBuf = sBuf.Replace("ddl_Change(this.id)", "window.external.ddl_Change(this.id)");
				sBuf = sBuf.Replace("On_Activate", "window.external.On_Activate");
				sBuf = sBuf.Replace("OnEnter_Click", "window.external.OnEnter_Click");
				sBuf = sBuf.Replace("On_KeyPress", "window.external.On_KeyPress");
				sBuf = sBuf.Replace("On_KeyDown", "window.external.On_KeyDown");
				sBuf = sBuf.Replace("ddl_DblClick", "window.external.ddl_DblClick");
				sBuf = sBuf.Replace("ddl_Click", "window.external.ddl_Click");
				sBuf = sBuf.Replace("LoadNextClientByTel()", "window.external.LoadNextClientByTel()");

				sBuf = sBuf.Replace("Css\\", _Token.sCssDir);
				// Hebrew uses Hotel.css; other languages use a numbered file, for example language
				// number 2 gives Hotel_2.css.
				sBuf = sBuf.Replace("Default.css", (_Token.eLang == EZCommon.eLang_t.eLang_HEB ? "Hotel.css" : "Hotel_" + _Token.iLang.ToString() + ".css"));
                // With the Deliveries license bit set, removing both comment markers turns the
                // block written as <!--Delivery ... Delivery--> into live markup; without it the
                // block stays commented out.
                if ((_Token.GetItem(_GGlobals.iResItemId).iLicenseType & (int)EZCommon.eLicenseType_t.eLicenseType_Deliveries) > 0)
                {
                    sBuf = sBuf.Replace("<!--Delivery", "");
                    sBuf = sBuf.Replace("Delivery-->", "");
                }				

				// The handler is attached after DocumentText is assigned; the new document
				// finishes loading later, after this method has continued, so DocumentCompleted
				// still reaches it.
				webBrowser1.DocumentText = sBuf;
				webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(this.webBrowser1_DocumentCompleted);
			}
			catch (Exception ex)
			{
				EZCommon.CLogger.LogErr("frmInvoice.Load", ex);
			}
           
			try
			{
				// The saved value is read as width, height, left, top; for example 700,600,10,20
				// gives a 700 by 600 window at position 10,20.
				string[] sBuf = _mdb.GetParam(this.Name + "Size").Split(Convert.ToChar(","));

				this.Height = Convert.ToInt32(sBuf[1]);
				this.Width = Convert.ToInt32(sBuf[0]);

				// A saved width under 820 is raised to 850, but only when the primary screen is
				// wider than 1000 pixels; with 700 on a 1280-wide screen the form opens 850 wide.
				if (this.Width < 820)
				{
                    try
                    {
                        if (Screen.PrimaryScreen.Bounds.Width > 1000)
                        {
                            this.Width = 850;
                        }
                    }
                    catch { }
				}
				// Position is applied after the size, so if the saved value has only two parts the
				// size is kept and the out-of-range error is swallowed below.
				this.Left = Convert.ToInt32(sBuf[2]);
				this.Top = Convert.ToInt32(sBuf[3]);
			}
			catch {}

            // The caption is passed through the dictionary for the session language after the size
            // is restored.
            this.Text = ((BCDictionary)_Token.Dictionary).Translate(this.Text, _Token.eLang);
		}
        private void LoadDdlInvoiceType()
        {
        }
        #endregion
    }
}
