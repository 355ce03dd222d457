/*
 * Keeps a short history of invoice keys per invoice item and HP index, stored as a '~'-joined
 * string in the parameter "RptZReset_<index>". The constructor loads it, dropping entries that are
 * negative or not numbers. ResetBy appends a key and saves the list through the database or the
 * service. getiMaxInvoiceInternalKey returns the last key added, or 0 when the list is empty.
 */
namespace GarveZo
{
	using System;
	using System.Collections;
	using System.Windows.Forms;
	using EZdb;
	using EZMisc;
	using EZMiscForms;
	using EZCommon;

	public class CRptZResetList
	{
		public ArrayList lst = new ArrayList();
		private CMdb _mdb;
		private short _iInvoiceItemId;
		private int _iHPIndex;


		public CRptZResetList(CMdb a_mdb, short a_iInvoiceItemId, int a_iHPIndex)
		{
			_mdb = a_mdb;
			_iInvoiceItemId = a_iInvoiceItemId;
			_iHPIndex = a_iHPIndex;

			string sCLRes = _mdb.GetParam(_iInvoiceItemId, "RptZReset_" + _iHPIndex.ToString());

			FromString(sCLRes);
		}


		public override string ToString()
		{
			string sRes = "";

			for (int i = 0; i < lst.Count; i++)
			{
				if (i > 0)
				{
					sRes += "~";
				}
				sRes += Convert.ToInt32(lst[i]).ToString();
			}
			return sRes;
		}


		private void FromString(string sValue)
		{
			if (sValue == null)
			{
				sValue = "";
			}
			string[] asValues = sValue.Split('~');
			lst.Clear();
			int i, iValue;
			for (i = 0; i < asValues.Length; i++)
			{
				iValue = -1;
				try
				{
					iValue = Convert.ToInt32(asValues[i]);
				}
				catch
				{
				}
				if (iValue > -1)
				{
					lst.Add(iValue);
				}
			}
		}


		public int getiMaxInvoiceInternalKey()
		{
			if (lst.Count == 0)
			{
				return 0;
			}
			return Convert.ToInt32(lst[lst.Count - 1]);
		}

	
		public void ResetBy(CWebService Service, int iInvoiceInternalKey)
		{
			// Trimming to five before appending caps the list at six entries; for example, six
			// stored keys lose the oldest and gain the new one.
			while (lst.Count > 5)
			{
				lst.RemoveAt(0);
			}
			lst.Add(iInvoiceInternalKey);
			string sCLRes = ToString();
			if (Service == null)
			{
				_mdb.SetParam(_iInvoiceItemId, "RptZReset_" + _iHPIndex.ToString(), sCLRes);
			}
			else
			{
				Service.InsUpdItemParam(_iInvoiceItemId, "RptZReset_" + _iHPIndex.ToString(), sCLRes);
			}
		}
	}
}
