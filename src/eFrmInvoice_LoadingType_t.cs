/*
 * Lists the ways an invoice form can be loaded: NotSet is zero and the other values count up from
 * one.
 */
using System.Windows.Forms;
using EZBrain;
using EZdb;
using GarveZo;
using EZMisc;
using EZResMgr;
using EZCommon;

namespace GarveZo
{
	public enum eFrmInvoice_LoadingType_t
	{
		NotSet = 0,
		InvoiceFor_CouponCompany,
		InvoiceFor_MonthlyPropertyOwner,
		PaymentToPropertyOwnr,
		InvoiceFor_DeliveryList
	}
}
