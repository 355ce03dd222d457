/*
 * Lists invoices and receipts in an embedded browser, lets the user tick some of each, and saves
 * join lines between the ticked items. Load fills the browser with a page template, and once that
 * page finishes loading LoadData runs two queries, copies status values from the second onto the
 * first, turns the rows into XML and renders them through an XSL sheet into the page's Content
 * element. Clicks in the HTML reach the public bt_Click through window.external, which is why the
 * form is COM-visible and set as the browser's ObjectForScripting. Ticking boxes recomputes totals
 * through CalcSetSum, and OK compares those totals before inserting join lines in online or
 * offline mode.
 */
using System;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Xml.Xsl;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using EZCommon;
using EZResMgr;
using EZBrain;
using EZMisc;
using EZMiscForms;
using EZdb;
using EZBrain.Invoice;
namespace GarveZo
{
	/// <summary>
	/// Summary description for InvoiceJoinReciepts.
	/// </summary>
	[ComVisible(true)]
	[PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
	public class InvoiceJoinReciepts : Form
	{
		/// <summary>
		/// Session context that supplies language, image and CSS folders, item ids, app mode, cache
		/// and the event hub used for printing.
		/// </summary>
		CInfoToken _Token;
		CMdb _mdb;
		/// <summary>
		/// Client whose invoices are listed; the query gets 0 instead when the all-open-invoices
		/// box is ticked.
		/// </summary>
		int _iClientId;
		WebBrowser webBrowser1;
		private System.ComponentModel.IContainer components;

		public InvoiceJoinReciepts(CInfoToken a_Token,CMdb a_mdb,int a_iClientId)
		{
			InitializeComponent();
			_Token = a_Token;
			_mdb = a_mdb;
			_iClientId = a_iClientId;
		}
		private void InvoiceJoinReciepts_Load(object sender, EventArgs e)
		{
			// Set before the page text is assigned, so the rewritten window.external.bt_Click
			// calls in the HTML reach this form's public bt_Click.
			webBrowser1.ObjectForScripting = this;
			try
			{
				string l_sDoc = EZMiscForms.CWasMisc.InnerHTML("EmptyPage.htm",_mdb,_Token,_Token.eLang);
				l_sDoc = l_sDoc.Replace("Images",_Token.sImagesDir);
				l_sDoc = l_sDoc.Replace("bt_Click(","window.external.bt_Click(");
				l_sDoc = l_sDoc.Replace(@"Css\",_Token.sCssDir);
				// Uses Hotel.css for the all-languages setting and otherwise a per-language sheet,
				// for example iLang 2 gives Hotel_2.css.
				l_sDoc = l_sDoc.Replace("Default.css",(_Token.eLang == eLang_t.ALL_LANGUAGES_t?"Hotel.css":"Hotel_" + _Token.iLang.ToString() + ".css"));
				webBrowser1.DocumentText = l_sDoc;
				// LoadData needs the Content element of the template, so it runs from
				// DocumentCompleted rather than directly here.
				webBrowser1.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(webBrowser1_DocumentCompleted);
			}
			catch(Exception e1)
			{
				CLogger.LogErr("StatRpts.Load",e1);
			}
			try
			{
				// Reads back the value saved by ResizeEnd as width,height,left,top, e.g.
				// "800,600,10,20"; a missing or short value throws inside the try and leaves any
				// properties not yet assigned as they were.
				string[] aStr = _mdb.GetParam(this.Name + "Size").Split(',');
				this.Height = Convert.ToInt32(aStr[1]);
				this.Width  = Convert.ToInt32(aStr[0]);
				this.Left   = Convert.ToInt32(aStr[2]);
				this.Top    = Convert.ToInt32(aStr[3]);
			}
			catch{}
			this.Text = _mdb.Translate(this.Text,_Token.eLang);
		}

		private void webBrowser1_DocumentCompleted(object sender, WebBrowserDocumentCompletedEventArgs e)
		{
			LoadData();
		}

		private void LoadData() 
		{
			HtmlElement l_xe;
			string l_sResult = "";
			string l_sFile;
			string l_sHtmlStr;
			DataSet l_Ds;
#region all open Invoice
			// If the checkbox is not on the page, the default false lists only this client's
			// invoices.
			bool l_bAllOpenInvoices = false;
			try
			{
				l_xe = webBrowser1.Document.GetElementById("bAllOpenInvoices");
				if(l_xe != null)
				{
					// The browser reports a ticked box's checked attribute as "True", the text
					// produced by true.ToString().
					l_bAllOpenInvoices = (l_xe.GetAttribute("checked") == true.ToString());
				}
			}
			catch{}
#endregion
			Cursor = Cursors.WaitCursor;
			StringWriter l_Writer = new StringWriter(new StringBuilder());
			XmlDataDocument l_XmlDoc = new XmlDataDocument();
			string l_sSql = "";
			// Placeholders in the stored query text are filled by plain string replacement, so
			// each value is inserted as literal text.
			l_sSql = _mdb.SQLQuery("Invoices");
			l_sSql = _mdb.RemoveRemarks(l_sSql);
			l_sSql = l_sSql.Replace("@bHeadOffice",(_Token.bHeadOffice ? "1" : "0"));
			l_sSql = l_sSql.Replace("@iItemId",_Token.iInvoiceItemId.ToString());
			l_sSql = l_sSql.Replace("@iInvoiceItemId",_Token.iInvoiceItemId.ToString());
			l_sSql = l_sSql.Replace("@iResItemId",_Token.iItemId.ToString());
			// Passes 0 instead of the client id when all open invoices are wanted.
			l_sSql = l_sSql.Replace("@iClientId",l_bAllOpenInvoices? "0":_iClientId.ToString());
			// The date window starts two years before today in yyyy-MM-dd form; the end uses a
			// fixed far-future value in another format.
			l_sSql = l_sSql.Replace("@dtStart",DateTime.Now.AddYears(-2).ToString("yyyy-MM-dd"));
			l_sSql = l_sSql.Replace("@dtEnd","01/01/2100");
			l_sSql = l_sSql.Replace("@iInvoiceId","0");
			l_sSql = l_sSql.Replace("@iOrderId","0");
			l_sSql = l_sSql.Replace("@iInvoiceType","-1");

			short l_iHPIndex = 0;
			try
			{
				// A missing or non-numeric parameter leaves the index at 0.
				l_iHPIndex = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId,"iHPIndex"));
			}
			catch{}
			l_sSql = l_sSql.Replace("@iHPIndex",l_iHPIndex.ToString());
			// The query text must hold two statements separated by '~': the first gives the
			// invoice rows and the second the status rows merged below; text without '~' makes
			// aStr[1] throw.
			string[] aStr = l_sSql.Split('~');
			
			l_sSql = aStr[0];

			l_Ds = _mdb.ds(l_sSql);
			DataSet l_Ds2 = _mdb.ds(aStr[1]);

			// Maps each invoice key to its row index in the first result; a duplicate key makes
			// Add throw.
			Dictionary<int,int> l_Dic = new Dictionary<int,int>();

			for(int i=0;i<l_Ds.Tables[0].Rows.Count;i++)
			{
				int l_iNum = Convert.ToInt32(l_Ds.Tables[0].Rows[i]["iInvoiceInternalKey"]);
				l_Dic.Add(l_iNum,i);
			}
			// Copies each non-zero status from the second result onto the matching invoice row;
			// status "0" or a key absent from the first result is skipped. For example key 17 with
			// status 2 overwrites iStatus on row l_Dic[17].
			for(int i=0;i<l_Ds2.Tables[0].Rows.Count;i++)
			{
				DataRow l_dr = l_Ds2.Tables[0].Rows[i];
				if(l_dr["iStatus"].ToString() == "0")
				{
					continue;
				}
				int l_iNum = Convert.ToInt32(l_dr["iInvoiceInternalKey"]);
				int l_iIndex = -1;
				if(l_Dic.ContainsKey(l_iNum))
				{
					l_iIndex = l_Dic[l_iNum];
					l_Ds.Tables[0].Rows[l_iIndex]["iStatus"] = l_dr["iStatus"];
				}
			}
			// The client id passed to the XML builder is 0 when all open invoices are shown.
			l_sResult = CMisc.xmlInvoiceJoinReciepts(l_Ds,this.Text,l_bAllOpenInvoices?0:_iClientId);

			l_sFile   = EZMiscForms.XslFactory.XmlXslPath(_Token,_mdb,_Token.eLang,"InvoiceJoinReciepts.xsl");

			l_XmlDoc.LoadXml(l_sResult);
			XslCompiledTransform l_xslDoc = new XslCompiledTransform();
			l_xslDoc.Load(l_sFile);

			l_xslDoc.Transform(l_XmlDoc,null,l_Writer);
			l_sHtmlStr = l_Writer.ToString();
			
			l_xe = webBrowser1.Document.GetElementById("Content");
			// Rendered HTML gets the same image-path and click-handler rewrites as the template
			// before insertion.
			l_sHtmlStr = l_sHtmlStr.Replace("Images",_Token.sImagesDir);
			l_sHtmlStr = l_sHtmlStr.Replace("bt_Click(","window.external.bt_Click(");
			l_xe.InnerHtml = l_sHtmlStr;

			Cursor = Cursors.Default;
		}
		
		private void InvoiceJoinReciepts_ResizeEnd(object sender, EventArgs e)
		{
			// Saves width, height, left and top in the order Load reads them back.
			_mdb.SetParam(this.Name + "Size",this.Width.ToString() + "," + this.Height.ToString() + "," + this.Left.ToString() + "," + this.Top.ToString());
		}
		/// <summary>
		/// Entry point for page buttons. The text before the first '_' in sId selects the action,
		/// so "chkInvoice_3" runs the chkInvoice case.
		/// </summary>
		public void bt_Click(string sId)
		{
			string[] aId = sId.Split('_');
			switch(aId[0])
			{
				case "btPrintInvoice1":
				case "btPrintInvoice2":
				case "btPrintInvoice3":
					HtmlElement l_xe = webBrowser1.Document.GetElementById(sId);
					short l_iItemId = Convert.ToInt16(l_xe.GetAttribute("iItemId"));
					int l_iInvoiceInternalKey = Convert.ToInt32(l_xe.GetAttribute("iInvoiceInternalKey"));
					// The event payload joins item id and invoice key with ';', e.g. "5;1234".
					_Token.GeneralEvent.RaiseEvent("btPrintInvoice",l_iItemId.ToString() + ";" + l_iInvoiceInternalKey.ToString());
					break;
				case "bAllOpenInvoices":
				{
					// The tick is read before LoadData because reloading replaces the page
					// content, this checkbox included, and it is set again afterwards.
					bool l_bAllOpenInvoices = false;
					try
					{
						l_xe = webBrowser1.Document.GetElementById("bAllOpenInvoices");
						l_bAllOpenInvoices = (l_xe.GetAttribute("checked") == true.ToString());
					}
					catch{}
					LoadData();
					if(l_bAllOpenInvoices)
					{
						l_xe = webBrowser1.Document.GetElementById("bAllOpenInvoices");
						l_xe.SetAttribute("checked","checked");
					}
				}
					break;
				case "chkInvoice":
				{
					int l_iRow   = Convert.ToInt32(aId[1]);
					// Totals are recomputed from every checkbox rather than adjusted for the row
					// clicked.
					CalcSetSum(0,0);
					break;
				}
				case "chkReciept":
				{
					int l_iRow   = Convert.ToInt32(aId[1]);
					CalcSetSum(0,0);
					break;
				}
				case "chkAllInvoices":
				{
					l_xe = webBrowser1.Document.GetElementById(sId);
					bool l_bChecked = (l_xe.GetAttribute("checked") == true.ToString());

					// Row ids run from 0 upward; the loop stops at the first missing id, so rows
					// after a gap are not reached, and with no rows at all the loop never starts.
					l_xe = webBrowser1.Document.GetElementById("chkInvoice_0");
					int l_iRow = 0;
					while(l_xe != null)
					{
						l_xe = webBrowser1.Document.GetElementById("chkInvoice_" + l_iRow.ToString());
						if(l_xe != null)
						{
							l_xe.SetAttribute("checked",l_bChecked?"checked":"");
						}
						l_iRow++;
					}
					CalcSetSum(0,0);
				}break;
				case "btOK":
				case "btOk":
				{
					bool l_bRet;
					decimal l_cTotalInvoices = 0;
					decimal l_cTotalReciepts = 0;
					ArrayList l_Invoices = null;
					ArrayList l_Reciepts = null;
					l_xe = webBrowser1.Document.GetElementById("lblTotalReciepts");
					try
					{
						l_cTotalReciepts = Convert.ToDecimal(l_xe.InnerHtml);
					}
					catch{}
					l_xe = webBrowser1.Document.GetElementById("lblTotalInvoices");
					try
					{
						l_cTotalInvoices = Convert.ToDecimal(l_xe.InnerHtml);
					}
					catch{}

					// Totals are parsed from the labels CalcSetSum fills; an unparsable label
					// counts as 0, and a zero on either side ends the click without saving.
					if(l_cTotalInvoices == 0 || l_cTotalReciepts == 0)
					{
						return;
					}
					// Totals within 3% of the invoice total pass: invoices 1000 and receipts 975
					// differ by 25, under 30, while 960 differs by 40 and falls through to the
					// message.
					l_bRet = Math.Abs(l_cTotalInvoices - l_cTotalReciepts) < Math.Abs(l_cTotalInvoices) * Convert.ToDecimal(0.03);
					// l_bRet becomes true here only when the message box result equals
					// DialogResult.OK.
					if (!l_bRet && CMsg.Show(this._Token, this._mdb.Msg(151, this._Token.eLang), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.OK)
					{
						l_bRet = true;
					}
					if (!l_bRet)
					{
						return;
					}
					// Collects the ticked rows, taking key and amount from each checkbox's
					// attributes.
					l_Invoices = new ArrayList();
					l_Reciepts = new ArrayList();
					l_xe = webBrowser1.Document.GetElementById("chkInvoice_0");
					int l_iRow = 0;
					while(l_xe != null)
					{
						l_xe = webBrowser1.Document.GetElementById("chkInvoice_" + l_iRow.ToString());
						if(l_xe != null)
						{
							if(l_xe.GetAttribute("checked") == true.ToString())
							{
								CInvoice l_Invoice = new CInvoiceOffLine(_Token,_mdb);
								l_Invoice.iInvoiceInternalKey = Convert.ToInt32(l_xe.GetAttribute("iInvoiceInternalKey"));
								l_Invoice.cAmount = Convert.ToDecimal(l_xe.GetAttribute("cAmount"));
								l_Invoices.Add(l_Invoice);
							}
						}
						l_iRow++;
					}

					l_xe = webBrowser1.Document.GetElementById("chkReciept_0");
					l_iRow = 0;
					while(l_xe != null)
					{
						l_xe = webBrowser1.Document.GetElementById("chkReciept_" + l_iRow.ToString());
						if(l_xe != null)
						{
							if(l_xe.GetAttribute("checked") == true.ToString())
							{
								CInvoice l_Invoice = new CInvoiceOffLine(_Token,_mdb);
								l_Invoice.iInvoiceInternalKey = Convert.ToInt32(l_xe.GetAttribute("iInvoiceInternalKey"));
								l_Invoice.cAmount = Convert.ToDecimal(l_xe.GetAttribute("cAmount"));
								l_Reciepts.Add(l_Invoice);
							}
						}
						l_iRow++;
					}
					CWebService l_ws;
					// When either side has at most one item, each item on the other side is linked
					// to the first item of this side; e.g. 3 invoices and 1 receipt give 3 lines,
					// all carrying that receipt's key.
					if(l_Invoices.Count <= 1 || l_Reciepts.Count <= 1)
					{
						BCInvJoinLine l_jl ;
						l_ws = null;
						// This branch builds its lines with _Token.iInvoiceItemId, as the other two do.
						if(l_Invoices.Count > 1)
						{
							for(int i = 0 ; l_bRet && i < l_Invoices.Count ;i++)
							{
								// Online mode shares one web service instance across all lines,
								// created on first use; offline lines go through the token's
								// cache.
								if(_Token.eAppMode == AppMode.ONLINE_t)
								{
									if(l_ws == null)
									{
										l_ws = new CWebService(_Token);
									}
									l_jl = new CInvJoinLine_OnLine(new CDBInterface(this._mdb,l_ws),this._Token.iInvoiceItemId);
								}
								else
								{
									l_jl = new CInvJoinLine_OffLine(new CDBInterface(this._mdb,null,this._Token.Cache),this._Token.iInvoiceItemId);
								}
								l_jl.iBaseInvInternalKey = ((CInvoice)l_Invoices[i]).iInvoiceInternalKey;
								CInvoice l_Reciept = (CInvoice)l_Reciepts[0];
								l_jl.iInvInternalKey = l_Reciept.iInvoiceInternalKey;
								// A false result from Insert stops further inserts through the
								// loop condition.
								l_bRet = l_jl.Insert();
							}
						}
						else
						{
							for(int i = 0  ; l_bRet && i < l_Reciepts.Count ;i++)
							{
								if(_Token.eAppMode == AppMode.ONLINE_t)
								{
									if(l_ws == null)
									{
										l_ws = new CWebService(_Token);
									}
									l_jl = new CInvJoinLine_OnLine(new CDBInterface(this._mdb,l_ws),this._Token.iInvoiceItemId);
								}
								else
								{
									l_jl = new CInvJoinLine_OffLine(new CDBInterface(this._mdb,null,this._Token.Cache),this._Token.iInvoiceItemId);
								}
								l_jl.iInvInternalKey = ((CInvoice)l_Reciepts[i]).iInvoiceInternalKey;
								CInvoice l_Invoice = (CInvoice)l_Invoices[0];
								l_jl.iBaseInvInternalKey = l_Invoice.iInvoiceInternalKey;
								l_bRet = l_jl.Insert();
							}
						}
						// Online mode then calls CDoRepl.ReplOnDiferentThread before the dialog
						// closes with OK.
						if(_Token.eAppMode == AppMode.ONLINE_t)
						{
							CDoRepl.ReplOnDiferentThread(_Token);
						}
						this.DialogResult = DialogResult.OK;
						return;
					}
					// Many-to-many case: every receipt is linked to every invoice, so 2 receipts
					// and 3 invoices give 6 Insert calls, using one join-line object per receipt
					// with only iBaseInvInternalKey changing between calls.
					BCInvJoinLine l_jl2;
					l_ws = null;
					for(int i = 0  ; l_bRet && i < l_Reciepts.Count ;i++)
					{
						if(_Token.eAppMode == AppMode.ONLINE_t)
						{
							if(l_ws == null)
							{
								l_ws = new CWebService(_Token);
							}
							l_jl2 = new CInvJoinLine_OnLine(new CDBInterface(this._mdb,l_ws),this._Token.iInvoiceItemId);
						}
						else
						{
							l_jl2 = new CInvJoinLine_OffLine(new CDBInterface(this._mdb,null,this._Token.Cache),this._Token.iInvoiceItemId);
						}
						l_jl2.iInvInternalKey = ((CInvoice)l_Reciepts[i]).iInvoiceInternalKey;
						for(int k = 0 ; l_bRet && k < l_Invoices.Count ; k++ )
						{
							CInvoice l_Invoice = (CInvoice)l_Invoices[k];
							l_jl2.iBaseInvInternalKey = l_Invoice.iInvoiceInternalKey;
							l_bRet = l_jl2.Insert();
						}
					}
					if(_Token.eAppMode == AppMode.ONLINE_t)
					{
						CDoRepl.ReplOnDiferentThread(_Token);
					}
					this.DialogResult = DialogResult.OK;
					return;
				}
				case "btCancel":
					this.DialogResult = DialogResult.Cancel;
					break;
			}
		}
		/// <summary>
		/// Sums cAmount over the ticked invoice boxes, then the ticked receipt boxes, and writes
		/// each total to its label; an unparsable amount counts as 0. The OK case parses these
		/// labels back, so both depend on this format.
		/// </summary>
		private void CalcSetSum(short iTenderId,short iCurrency)
		{
			HtmlElement l_xe;
			l_xe = webBrowser1.Document.GetElementById("chkInvoice_0");
			decimal l_cTotal = 0,l_amt;
			int l_iRow = 0;
			while(l_xe != null)
			{
				l_xe = webBrowser1.Document.GetElementById("chkInvoice_" + l_iRow.ToString());
				if(l_xe != null)
				{
					if(l_xe.GetAttribute("checked") == true.ToString())
					{
						try
						{
							l_amt = Convert.ToDecimal(l_xe.GetAttribute("cAmount"));
						}
						catch
						{
							l_amt = 0;
						}
						l_cTotal += l_amt;
					}
				}
				l_iRow++;
			}
			l_xe = webBrowser1.Document.GetElementById("lblTotalInvoices");
			// N2 gives two decimals with group separators, e.g. 1234.5 becomes 1,234.50 in a
			// culture using comma groups.
			l_xe.InnerText = l_cTotal.ToString("N2");
			l_cTotal = 0;
			l_xe = webBrowser1.Document.GetElementById("chkReciept_0");
			l_iRow = 0;
			while(l_xe != null)
			{
				l_xe = webBrowser1.Document.GetElementById("chkReciept_" + l_iRow.ToString());
				if(l_xe != null)
				{
					if(l_xe.GetAttribute("checked") == true.ToString())
					{
						try
						{
							l_amt = Convert.ToDecimal(l_xe.GetAttribute("cAmount"));
						}
						catch
						{
							l_amt = 0;
						}
						l_cTotal += l_amt;
					}
				}
				l_iRow++;
			}
			l_xe = webBrowser1.Document.GetElementById("lblTotalReciepts");
			l_xe.InnerText = l_cTotal.ToString("N2");
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(InvoiceJoinReciepts));
			this.webBrowser1 = new System.Windows.Forms.WebBrowser();
			this.SuspendLayout();
			// 
			// webBrowser1
			// 
			this.webBrowser1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.webBrowser1.Location = new System.Drawing.Point(0, 0);
			this.webBrowser1.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser1.Name = "webBrowser1";
			this.webBrowser1.Size = new System.Drawing.Size(630, 272);
			this.webBrowser1.TabIndex = 0;
			// 
			// InvoiceJoinReciepts
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(630, 272);
			this.Controls.Add(this.webBrowser1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "InvoiceJoinReciepts";
			this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
			this.Text = "InvoiceJoinReciepts";
			this.Load += new System.EventHandler(this.InvoiceJoinReciepts_Load);
			this.ResizeEnd += new System.EventHandler(this.InvoiceJoinReciepts_ResizeEnd);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
