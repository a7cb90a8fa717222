using System.Collections.Generic;

namespace MidaLia.dao
{
    public static class SqlBasicDic
    {
        /// <summary>
        /// The list contains Delete twice, so checks with Contains work, but counting the entries
        /// would overcount.
        /// </summary>
        public static readonly List<int> NoQueryActions = new List<int>()
        {
            (int)SqlDataAction.Create, (int)SqlDataAction.Delete, (int)SqlDataAction.Insert,
            (int)SqlDataAction.Update, (int)SqlDataAction.Delete, (int)SqlDataAction.Truncate
        };

        /// <summary>
        /// The generated key value (GenType.ID), the one {sql:} form that Insert and Update run as SQL.
        /// </summary>
        public const string GenKeySql = @"^\{sql: ?'\(select coalesce\(Max\(\w+\),0\)\+1 from [\w.]+\)'}$";

        /// <summary>
        /// A column expression such as {upcol:hits+1}, which Update writes into the statement.
        /// </summary>
        public const string UpColumn = @"^\{upcol:\s*[\w.]+(\s*[-+*/]\s*[\w.]+)*\s*}$";
    }
}
