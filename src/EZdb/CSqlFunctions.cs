using System;
using Mono.Data.Sqlite;

namespace EZdb
{
    /// <summary>
    /// Functions that the given SQL uses and SQLite lacks.
    /// </summary>
    internal static class CSqlFunctions
    {
        public static void Register()
        {
            SqliteFunction.RegisterFunction(typeof(Len));
        }

        [SqliteFunction(Name = "len", Arguments = 1, FuncType = FunctionType.Scalar)]
        private class Len : SqliteFunction
        {
            public override object Invoke(object[] args)
            {
                return args[0] == null || args[0] is DBNull ? (object)DBNull.Value : Convert.ToString(args[0]).TrimEnd().Length;
            }
        }
    }
}
