using System;
using System.Collections;
using System.Data;
using EZCommon;

namespace EZdb
{
    /// <summary>
    /// One expense type of a business item (ExpensesTypes table).
    /// </summary>
    public class CExpenseType
    {
        private CMdb _mdb;

        public int iItemId { get; set; }
        public short iExpenseId { get; set; }
        public string sDesc { get; set; }
        public eExpenseType_t eExpenseType { get; set; }
        public decimal cPartiality { get; set; }
        public decimal cDepreciation { get; set; }
        public decimal cVatPartiality { get; set; }
        public decimal cPropOwner { get; set; }

        public CExpenseType(CMdb a_mdb)
        {
            _mdb = a_mdb;
        }

        public CExpenseType(CWebService a_Service)
        {
            // The service applies the change to the same database.
            _mdb = a_Service.mdb;
        }

        /// <summary>
        /// Inserts a new type (iExpenseId 0 takes the item's next id) or updates an existing one.
        /// </summary>
        public void InsUpd()
        {
            if (iExpenseId == 0)
            {
                iExpenseId = Convert.ToInt16(_mdb.ExecuteIntScalar("SELECT ifnull(max(iExpenseId), 0) + 1 FROM ExpensesTypes"));
                _mdb.Execute("INSERT INTO ExpensesTypes (iItemId, iExpenseId, sDesc, iExpenseType, cPartiality, cDepreciation, cVatPartiality, cPropOwner)" +
                    " VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7)", iItemId, iExpenseId, sDesc, (int)eExpenseType, cPartiality, cDepreciation, cVatPartiality, cPropOwner);
            }
            else
                _mdb.Execute("UPDATE ExpensesTypes SET sDesc = @p2, iExpenseType = @p3, cPartiality = @p4, cDepreciation = @p5, cVatPartiality = @p6, cPropOwner = @p7" +
                    " WHERE iItemId = @p0 AND iExpenseId = @p1", iItemId, iExpenseId, sDesc, (int)eExpenseType, cPartiality, cDepreciation, cVatPartiality, cPropOwner);
        }
    }

    /// <summary>
    /// The expense types of a business item.
    /// </summary>
    public class CExpenseTypeList
    {
        private short _iItemId;
        public ArrayList lstExpenses { get; private set; }

        public CExpenseTypeList(short a_iItemId)
        {
            _iItemId = a_iItemId;
            lstExpenses = new ArrayList();
        }

        /// <summary>
        /// Loads the item's types by id; bAddAll is kept for the callers (the list always holds all types).
        /// </summary>
        public void LoadFromDB(CMdb a_mdb, bool bAddAll)
        {
            lstExpenses.Clear();
            DataSet ds = a_mdb.ds("SELECT * FROM ExpensesTypes WHERE iItemId = @p0 ORDER BY iExpenseId", (int)_iItemId);
            foreach (DataRow dr in ds.Tables[0].Rows)
            {
                CExpenseType et = new CExpenseType(a_mdb);
                et.iItemId = _iItemId;
                et.iExpenseId = Convert.ToInt16(dr["iExpenseId"]);
                et.sDesc = dr["sDesc"].ToString();
                et.eExpenseType = (eExpenseType_t)Convert.ToInt32(dr["iExpenseType"]);
                et.cPartiality = dr["cPartiality"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["cPartiality"]);
                et.cDepreciation = dr["cDepreciation"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["cDepreciation"]);
                et.cVatPartiality = dr["cVatPartiality"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["cVatPartiality"]);
                et.cPropOwner = dr["cPropOwner"] == DBNull.Value ? 0 : Convert.ToDecimal(dr["cPropOwner"]);
                lstExpenses.Add(et);
            }
        }
    }
}
