using System.Collections.Generic;

namespace EZCommon
{
    /// <summary>
    /// A question the invoice service asks before it loads a document: its kind (eQuestionType_t),
    /// text, key and, for a choice, the options (key, text).
    /// </summary>
    public class CHandShakeQuestionLine
    {
        public int iType { get; set; }
        public string sQuestion { get; set; }
        public string sKey { get; set; }
        public List<KeyValuePair<int, string>> Options { get; set; }
    }

    /// <summary>
    /// The clerk's answer to a question of the invoice service (CHandShakeQuestionLine), by the question's key.
    /// </summary>
    public class CHandShakeAnswerLine
    {
        public string sAnswer { get; set; }
        public string sKey { get; set; }
    }
}
