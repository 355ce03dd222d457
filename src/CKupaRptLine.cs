/*
 * Plain holder of four public id fields, with no behaviour.
 */
using System;

namespace GarveZo
{
	public class CKupaRptLine
	{
		public Int16 iItemId;
		public int iLineId;
		public Int16 iKupaId;
		public int iInvoiceTenderLineId;
		public CKupaRptLine() { }
	}
}
