using EZdb;

namespace EZCommon
{
    public class CtblJoinLine
    {
        public CtblJoinLine(CDBInterface p0)
        {
            // GEN-TODO
        }
        public int eJoinType { get; set; }
        public int iItemId { get; set; }
        public int iLeftId { get; set; }
        public int iRightId { get; set; }
        public string sText { get; set; }
        public void InsUpd()
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
        public static int LineToJoin(eOrderLineType_t p0)
        {
            throw new System.NotImplementedException(); // GEN-TODO
        }
    }
}
