using System;
using EZdb;

namespace EZCommon
{
    /// <summary>
    /// The remark of one record (tblRemarks): the record's item, kind and id.
    /// </summary>
    public class CtblRemarkLine
    {
        private CDBInterface _DBInterface;

        public etblTextRefType_t etblTextRefType { get; set; }
        public int iItemId { get; set; }
        public int iRefId { get; set; }
        public string sRemark { get; set; }

        public CtblRemarkLine(CDBInterface a_DBInterface)
        {
            _DBInterface = a_DBInterface;
            sRemark = "";
        }

        /// <summary>
        /// Reads the record's remark; "" when it has none.
        /// </summary>
        public void LoadFromDB()
        {
            object o = _DBInterface.mdb.Scalar("SELECT sRemark FROM tblRemarks WHERE iItemId = @p0 AND iRefType = @p1 AND iRefId = @p2",
                iItemId, (int)etblTextRefType, iRefId);
            sRemark = o == null || o == DBNull.Value ? "" : o.ToString();
        }

        /// <summary>
        /// Writes the record's remark, replacing the one it had.
        /// </summary>
        public void InsUpd()
        {
            _DBInterface.mdb.Execute("INSERT OR REPLACE INTO tblRemarks (iItemId, iRefType, iRefId, sRemark, dtRepl) VALUES (@p0, @p1, @p2, @p3, @p4)",
                iItemId, (int)etblTextRefType, iRefId, sRemark, dt.Now());
        }
    }
}
