/*
 * Carries a reply back: the loaded lines, questions for the clerk, an error code and text, a
 * remark and an untyped session object.
 */
using System.Collections.Generic;

namespace EZCommon
{
    public class CFrmInvoiceResponse
    {
        public List<CHandShakeQuestionLine> HandShakeResponse { get; set; }
        public int iErr { get; set; }
        public List<CInvoiceLines_Plus> Lines { get; set; }
        public string sErr { get; set; }
        public object Session_ish { get; set; }
        public string sRemark { get; set; }
    }
}
