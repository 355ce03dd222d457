/*
 * Dialog that joins an invoice-type document to an order, or removes that join, depending on the
 * mode passed to the constructor. The user types an invoice number in txt_0 and an order number in
 * txt_1, and picks a document type in ddlInvoiceType. Load fills the list and the captions in the
 * token's language. Each text box checks its value against the database as it changes and shows
 * the result in lblRemark. The OK button runs the same lookups again, calls CJoinInvoiceOrder to
 * make or delete the join, and then starts replication and refreshes paid marks.
 */
using System;
using System.Windows.Forms;
using EZCommon;
using EZdb;
using EZMisc;
using EZMiscForms;
using EZBrain;
using EZResMgr;


namespace GarveZo.Forms
{
    /// <summary>
    /// Setting DialogResult closes the form when it is shown with ShowDialog, which is how Cancel
    /// ends it.
    /// </summary>
    public class JoinInvoiceOrder : System.Windows.Forms.Form
    {
        /// <summary>
        /// Database object passed in by the caller. It runs every query here and supplies
        /// translations and numbered messages.
        /// </summary>
        private CMdb _mdb;
        /// <summary>
        /// Supplies the language, item ids, Item and the app mode that decide which queries and
        /// service calls run.
        /// </summary>
        private CInfoToken _Token;
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created only in server mode, on the first OK click that needs it. Otherwise it stays
        /// null and is passed as null to MakeJoin, DelJoin and CDBInterface.
        /// </summary>
        private CWebService _Service;
        /// <summary>
        /// eAdd makes OK create a join. Any other value makes OK delete one.
        /// </summary>
        private eAddDelete_e _eAddDelete;
        private System.Windows.Forms.Label lblRemark;
        private System.Windows.Forms.Button btOk;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.Label lblTH_Lang_0;
        private System.Windows.Forms.TextBox txt_1;
        private System.Windows.Forms.Label lblBorder_0_1;
        private System.Windows.Forms.Label lblKey;
        private System.Windows.Forms.TextBox txt_0;
        private System.Windows.Forms.Label lblBorder_0_0;
        /// <summary>
        /// SelectedIndex, from 0 to 3, is written directly as iInvoiceType in the queries, so the
        /// order of items added in Load must match the stored type codes.
        /// </summary>
        private System.Windows.Forms.ComboBox ddlInvoiceType;

        #region ctor
        public JoinInvoiceOrder(CInfoToken a_Token, CMdb a_mdb, eAddDelete_e a_eAddDelete)
        {
            InitializeComponent();
            _Token = a_Token;
            _mdb = a_mdb;
            _eAddDelete = a_eAddDelete;
        }
        #endregion

        #region methods
        /// <summary>
        /// Wired to ResizeEnd in InitializeComponent but does nothing.
        /// </summary>
        private void JoinInvoiceOrder_ResizeEnd(object sender, System.EventArgs e)
        {
        }
        #endregion

        #region events
        private void JoinInvoiceOrder_Load(object sender, System.EventArgs e)
        {
            ddlInvoiceType.Items.Add(_mdb.Translate("Invoice", _Token.eLang));
            ddlInvoiceType.Items.Add(_mdb.Translate("Receipt", _Token.eLang));
            ddlInvoiceType.Items.Add(_mdb.Translate("Invoice", _Token.eLang) + " - " + _mdb.Translate("Receipt", _Token.eLang));
            ddlInvoiceType.Items.Add(_mdb.Translate("Credit Invoice", _Token.eLang));

            // Index 2 is the combined "Invoice - Receipt" entry added just above.
            ddlInvoiceType.SelectedIndex = 2;

            lblKey.Text = _mdb.Translate("Invoice", _Token.eLang) + " / " + _mdb.Translate("Receipt", _Token.eLang); 
            lblTH_Lang_0.Text = _mdb.Translate("Reservation", _Token.eLang) ;
            btOk.Text = _mdb.Translate((_eAddDelete == eAddDelete_e.eAdd) ? "Join" : "Delete" , _Token.eLang);
            // Clears the designer placeholder text so no remark shows until a check runs.
            lblRemark.Text = "";
        }

        private void btCancel_Click(object sender, System.EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Does nothing unless both boxes hold text. After parsing, both modes check that the
        /// invoice exists for the chosen type and iHPIndex. They also check that exactly one order
        /// row with iLineType 0 exists. Then they read the invoice's internal key and the iOrderId
        /// already stored on it. Join requires that stored id to be 0, and delete requires it to
        /// equal the typed order.
        /// </summary>
        private void btOk_Click(object sender, System.EventArgs e)
        {
            bool Ok = false;
            string TCmd;
            // Stays 0 if GetParam throws or its value cannot convert to a short, because the catch
            // ignores every exception.
            short iInvoiceHP = 0;
            try
            {
                iInvoiceHP = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId,"iHPIndex"));
            }
            catch
            {
            }
            int InvoiceInternalKey;
            int OrderId;
            int OrderHP;

            if (txt_0.Text.Length > 0 && txt_1.Text.Length > 0)
            {
                // Text that isn't a number shows the remark and stops here. The live checks below
                // also use TryParse.
                int InvoiceId;
                if (!int.TryParse(txt_0.Text, out InvoiceId) || !int.TryParse(txt_1.Text, out OrderId))
                {
                    lblRemark.Text = _mdb.Translate("Not Exists", _Token.eLang);
                    return;
                }

                if (_eAddDelete == eAddDelete_e.eAdd)
                {
                    TCmd  = "select count(iInvoiceId) from InvoiceHeader where iItemId = {0} and iHPIndex = {3} and iInvoiceType = {2} and iInvoiceId = {1}";
                    // The placeholders are out of order in the text. For item 5, invoice 120, type
                    // index 2 and iInvoiceHP 1 the query reads "iItemId = 5 and iHPIndex = 1 and
                    // iInvoiceType = 2 and iInvoiceId = 120".
                    TCmd = System.String.Format(TCmd, _Token.Item.iInvoiceItemId, InvoiceId, ddlInvoiceType.SelectedIndex.ToString(),iInvoiceHP);
                    _mdb.ExecuteIntScalar(TCmd);
                    // In join mode, a missing invoice or order shows no message; the click simply
                    // ends.
                    if (_mdb.ExecuteIntScalar(TCmd) > 0)
                    {
                        // Orders are filtered by Item.iItemId, while invoice headers use
                        // Item.iInvoiceItemId.
                        TCmd = "select count(iOrderId) from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0";
                        TCmd = System.String.Format(TCmd, _Token.Item.iItemId, OrderId);
                        if (_mdb.ExecuteIntScalar(TCmd) == 1)
                        {
                            TCmd = "select iInvoiceInternalKey from InvoiceHeader where iItemId = {0} and iHPIndex = {3} and iInvoiceType = {2} and iInvoiceId = {1}";
                            TCmd = System.String.Format(TCmd, _Token.Item.iInvoiceItemId, InvoiceId, ddlInvoiceType.SelectedIndex.ToString(),iInvoiceHP);
                            InvoiceInternalKey = _mdb.ExecuteIntScalar(TCmd);

                            TCmd = "select iOrderId from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}";
                            TCmd = System.String.Format(TCmd, _Token.Item.iInvoiceItemId, InvoiceInternalKey);
                            // The order id currently stored on this invoice header. A value of 0
                            // means it is not joined to any order yet.
                            OrderHP = _mdb.ExecuteIntScalar(TCmd);

                            if (OrderHP == 0)
                            {
                                CJoinInvoiceOrder JIO = new CJoinInvoiceOrder();
                                JIO.iItemId = _Token.iItemId;
                                // If reading Item throws, the token's own item id is used as the
                                // invoice item.
                                try
                                {
                                    JIO.iInvoiceItemId = _Token.Item.iInvoiceItemId;
                                }
                                catch
                                {
                                    JIO.iInvoiceItemId = _Token.iItemId;
                                }
                                // TryParse already succeeded on this text, so this gives the same
                                // value as OrderId.
                                JIO.iOrderId = Convert.ToInt32(txt_1.Text);
                                JIO.iInvoiceInternalKey = InvoiceInternalKey;
                                if (_Token.eAppMode == AppMode.eServer)
                                {
                                    if (_Service == null)
                                    {
                                        _Service = new CWebService(_Token);
                                    }
                                }
                                // Passes _Service, which is null outside server mode.
                                Ok = JIO.MakeJoin(_mdb, _Service);
                                if (Ok)
                                {
                                    // Emptying the boxes fires their TextChanged handlers, but
                                    // both skip empty text, so lblRemark keeps its last value.
                                    this.txt_0.Text = this.txt_1.Text = "";
                                    CMsg.Show(_Token, _mdb.Msg(6, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }

                                // Replication is started whenever the app is not offline, whether
                                // or not the join succeeded.
                                if (_Token.eAppMode != AppMode.eOffline)
                                {
                                    CDoRepl.ReplOnDiferentThread(_Token);
                                }
                            if (Ok)
                            {
                               // Paid marks are refreshed only after a successful join. They use
                               // the invoice item that GetItem returns for JIO.iItemId.
                               CPaidProcs.Upd_Paid_Marks(new CDBInterface(_mdb,_Service), _Token.GetItem(JIO.iItemId).iInvoiceItemId, JIO.iItemId, JIO.iOrderId, eResPaidMark_WhatChanged_t.eUpd);
                            }
                            }
                            else
                            {
                                string sMsg = _mdb.Msg(349, _Token.eLang);
                                // The message's "@2" marker gets the order this invoice is already
                                // joined to. For example, OrderHP 77 puts "77" in the text.
                                sMsg = sMsg.Replace("@2", OrderHP.ToString());
                                CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                    }
                }
                else
                {
                    // Delete mode repeats the same invoice, order and key lookups as join mode
                    // before deciding.
                    TCmd  = "select count(iInvoiceId) from InvoiceHeader where iItemId = {0} and iHPIndex = {3} and iInvoiceType = {2} and iInvoiceId = {1}";
                    TCmd = System.String.Format(TCmd, _Token.Item.iInvoiceItemId, InvoiceId, ddlInvoiceType.SelectedIndex.ToString(),iInvoiceHP);
                    _mdb.ExecuteIntScalar(TCmd);
                    if (_mdb.ExecuteIntScalar(TCmd) > 0)
                    {
                        TCmd = "select count(iOrderId) from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0";
                        TCmd = System.String.Format(TCmd, _Token.Item.iItemId, OrderId);
                        if (_mdb.ExecuteIntScalar(TCmd) == 1)
                        {
                            TCmd = "select iInvoiceInternalKey from InvoiceHeader where iItemId = {0} and iHPIndex = {3} and iInvoiceType = {2} and iInvoiceId = {1}";
                            TCmd = System.String.Format(TCmd, _Token.Item.iInvoiceItemId, InvoiceId, ddlInvoiceType.SelectedIndex.ToString(),iInvoiceHP);
                            InvoiceInternalKey = _mdb.ExecuteIntScalar(TCmd);

                            TCmd = "select iOrderId from InvoiceHeader where iItemId = {0} and iInvoiceInternalKey = {1}";
                            TCmd = System.String.Format(TCmd, _Token.Item.iInvoiceItemId, InvoiceInternalKey);
                            OrderHP = _mdb.ExecuteIntScalar(TCmd);

                            // The join is removed only when the invoice currently points to the
                            // typed order. A different order or 0 goes to the "not related"
                            // message.
                            if (OrderHP == Convert.ToInt32(txt_1.Text))
                            {
                                CJoinInvoiceOrder JIO = new CJoinInvoiceOrder();
                                JIO.iItemId = _Token.iItemId;
                                try
                                {
                                    JIO.iInvoiceItemId = _Token.Item.iInvoiceItemId;
                                }
                                catch
                                {
                                    JIO.iInvoiceItemId = _Token.iItemId;
                                }
                                // Equal to the typed order here because of the check above.
                                JIO.iOrderId = OrderHP;
                                JIO.iInvoiceInternalKey = InvoiceInternalKey;
                                if (_Token.eAppMode == AppMode.eServer)
                                {
                                    if (_Service == null)
                                    {
                                        _Service = new CWebService(_Token);
                                    }
                                }
                                Ok = JIO.DelJoin(_mdb, _Service);
                                if (Ok)
                                {
                                    this.txt_0.Text = this.txt_1.Text = "";
                                    CMsg.Show(_Token, _mdb.Msg(6, _Token.eLang), MessageBoxButtons.OK, MessageBoxIcon.Information);
                                }

                                // As in join mode, replication runs unless offline, regardless of
                                // the result of DelJoin.
                                if (_Token.eAppMode != AppMode.eOffline)
                                {
                                    CDoRepl.ReplOnDiferentThread(_Token);
                                }

                                if (Ok)
                                {
                                    CPaidProcs.Upd_Paid_Marks(new CDBInterface(_mdb,_Service), _Token.GetItem(JIO.iItemId).iInvoiceItemId, JIO.iItemId, JIO.iOrderId, eResPaidMark_WhatChanged_t.eUpd);
                                }
                            }
                            else
                            {
                                string sMsg = _mdb.Msg(349, _Token.eLang);
                                sMsg = "Invoice and Order are not related";
                                CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Information);
                            }
                        }
                        else
                        {
                            // Reached when the order count is not exactly 1, that is none or more
                            // than one matching row.
                            string sMsg = _mdb.Msg(349, _Token.eLang);
                            sMsg = "Order Not exists";
                            CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        }

                    }
                    else
                    {
                        // No header matched this item, type index, iHPIndex and invoice number.
                        string sMsg = _mdb.Msg(349, _Token.eLang);
                        sMsg = "Invoice Not exists";
                        CMsg.Show(_Token, sMsg, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }

                }
            }

        }

        /// <summary>
        /// Gives feedback while the user types. The query matches only item and invoice number, not
        /// the chosen type, so the remark can clear even though OK later finds no invoice of the
        /// selected type.
        /// </summary>
        private void txt_0_TextChanged(object sender, System.EventArgs e)
        {
            if (txt_0.Text.Length > 0)
            { 
                short iInvoiceHP = 0;
                try
                {
                    iInvoiceHP = Convert.ToInt16(_mdb.GetParam(_Token.iInvoiceItemId,"iHPIndex"));
                }
                catch
                {
                } 
                int iInvoiceId;
                // Text that is not a number leaves iInvoiceId at 0, so invoice 0 is looked up.
                int.TryParse(txt_0.Text, out iInvoiceId);
                var TCmd  = "select count(iInvoiceId) from InvoiceHeader where iItemId = {0} and iInvoiceId = {1}";
                TCmd = System.String.Format(TCmd, _Token.Item.iInvoiceItemId, iInvoiceId);
                // Any count above zero clears the remark. Clearing the box skips the check
                // entirely and leaves the old remark.
                if (_mdb.ExecuteIntScalar(TCmd) == 0)
                {
                    lblRemark.Text = _mdb.Translate("Not Exists", _Token.eLang);
                }
                else
                {
                    lblRemark.Text = "";
                }
            }
        }

        /// <summary>
        /// Same live check for the order box, using the same Orders filter that OK uses. It also
        /// shares lblRemark with the invoice box, so the last box edited decides the text.
        /// </summary>
        private void txt_1_TextChanged(object sender, System.EventArgs e)
        {
            if (txt_1.Text.Length > 0)
            {
                int iOrderId;
                // Non-numeric text becomes order 0 for the lookup.
                int.TryParse(txt_1.Text, out iOrderId);
                var TCmd = "select count(iOrderId) from Orders where iItemId = {0} and iOrderId = {1} and iLineType = 0";
                TCmd = System.String.Format(TCmd, _Token.Item.iItemId, iOrderId);
                if (_mdb.ExecuteIntScalar(TCmd) == 0)
                {
                    lblRemark.Text = _mdb.Translate("Not Exists", _Token.eLang);
                }
                else
                {
                    lblRemark.Text = "";
                }
            }
        }
        #endregion

        #region Windows Form Designer generated code

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed. _mdb and _Service are not released here.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(JoinInvoiceOrder));
            this.lblRemark = new System.Windows.Forms.Label();
            this.btOk = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.lblTH_Lang_0 = new System.Windows.Forms.Label();
            this.txt_1 = new System.Windows.Forms.TextBox();
            this.lblBorder_0_1 = new System.Windows.Forms.Label();
            this.lblKey = new System.Windows.Forms.Label();
            this.txt_0 = new System.Windows.Forms.TextBox();
            this.lblBorder_0_0 = new System.Windows.Forms.Label();
            this.ddlInvoiceType = new System.Windows.Forms.ComboBox();
            this.SuspendLayout();
            // 
            // lblRemark
            // 
            this.lblRemark.AutoSize = true;
            this.lblRemark.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblRemark.ForeColor = System.Drawing.Color.Goldenrod;
            this.lblRemark.Location = new System.Drawing.Point(301, 130);
            this.lblRemark.Name = "lblRemark";
            this.lblRemark.Size = new System.Drawing.Size(41, 13);
            this.lblRemark.TabIndex = 22;
            this.lblRemark.Text = "label1";
            // 
            // btOk
            // 
            this.btOk.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(21)))), ((int)(((byte)(116)))), ((int)(((byte)(185)))));
            this.btOk.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btOk.ForeColor = System.Drawing.Color.White;
            this.btOk.Location = new System.Drawing.Point(221, 130);
            this.btOk.Name = "btOk";
            this.btOk.Size = new System.Drawing.Size(80, 28);
            this.btOk.TabIndex = 21;
            this.btOk.Text = "עדכן";
            this.btOk.UseVisualStyleBackColor = false;
            this.btOk.Click += new System.EventHandler(this.btOk_Click);
            // 
            // btCancel
            // 
            this.btCancel.BackColor = System.Drawing.Color.Gray;
            this.btCancel.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.btCancel.ForeColor = System.Drawing.Color.White;
            this.btCancel.Location = new System.Drawing.Point(135, 130);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(80, 28);
            this.btCancel.TabIndex = 20;
            this.btCancel.Text = "סגור";
            this.btCancel.UseVisualStyleBackColor = false;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // lblTH_Lang_0
            // 
            this.lblTH_Lang_0.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblTH_Lang_0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblTH_Lang_0.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblTH_Lang_0.Location = new System.Drawing.Point(287, 20);
            this.lblTH_Lang_0.Name = "lblTH_Lang_0";
            this.lblTH_Lang_0.Size = new System.Drawing.Size(112, 40);
            this.lblTH_Lang_0.TabIndex = 27;
            this.lblTH_Lang_0.Text = "Hebrew";
            this.lblTH_Lang_0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txt_1
            // 
            this.txt_1.Location = new System.Drawing.Point(294, 68);
            this.txt_1.Name = "txt_1";
            this.txt_1.Size = new System.Drawing.Size(95, 20);
            this.txt_1.TabIndex = 26;
            this.txt_1.TextChanged += new System.EventHandler(this.txt_1_TextChanged);
            // 
            // lblBorder_0_1
            // 
            this.lblBorder_0_1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblBorder_0_1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblBorder_0_1.Location = new System.Drawing.Point(287, 62);
            this.lblBorder_0_1.Name = "lblBorder_0_1";
            this.lblBorder_0_1.Size = new System.Drawing.Size(112, 32);
            this.lblBorder_0_1.TabIndex = 28;
            // 
            // lblKey
            // 
            this.lblKey.BackColor = System.Drawing.Color.WhiteSmoke;
            this.lblKey.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblKey.Font = new System.Drawing.Font("Tahoma", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblKey.Location = new System.Drawing.Point(27, 20);
            this.lblKey.Name = "lblKey";
            this.lblKey.Size = new System.Drawing.Size(258, 40);
            this.lblKey.TabIndex = 24;
            this.lblKey.Text = "Key";
            this.lblKey.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // txt_0
            // 
            this.txt_0.Location = new System.Drawing.Point(182, 68);
            this.txt_0.Name = "txt_0";
            this.txt_0.Size = new System.Drawing.Size(95, 20);
            this.txt_0.TabIndex = 23;
            this.txt_0.TextChanged += new System.EventHandler(this.txt_0_TextChanged);
            // 
            // lblBorder_0_0
            // 
            this.lblBorder_0_0.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblBorder_0_0.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this.lblBorder_0_0.Location = new System.Drawing.Point(27, 62);
            this.lblBorder_0_0.Name = "lblBorder_0_0";
            this.lblBorder_0_0.Size = new System.Drawing.Size(258, 32);
            this.lblBorder_0_0.TabIndex = 25;
            // 
            // ddlInvoiceType
            // 
            this.ddlInvoiceType.FormattingEnabled = true;
            this.ddlInvoiceType.Location = new System.Drawing.Point(32, 68);
            this.ddlInvoiceType.Name = "ddlInvoiceType";
            this.ddlInvoiceType.Size = new System.Drawing.Size(143, 21);
            this.ddlInvoiceType.TabIndex = 29;
            // 
            // JoinInvoiceOrder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(423, 273);
            this.Controls.Add(this.ddlInvoiceType);
            this.Controls.Add(this.lblTH_Lang_0);
            this.Controls.Add(this.txt_1);
            this.Controls.Add(this.lblBorder_0_1);
            this.Controls.Add(this.lblKey);
            this.Controls.Add(this.txt_0);
            this.Controls.Add(this.lblBorder_0_0);
            this.Controls.Add(this.lblRemark);
            this.Controls.Add(this.btOk);
            this.Controls.Add(this.btCancel);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "JoinInvoiceOrder";
            this.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.RightToLeftLayout = true;
            this.Text = "JoinInvoiceOrder";
            this.Load += new System.EventHandler(this.JoinInvoiceOrder_Load);
            this.ResizeEnd += new System.EventHandler(this.JoinInvoiceOrder_ResizeEnd);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
