using System.Collections.Generic;

namespace MidaLia.dao
{
    public static class SqlBasicDic
    {
        /// <summary>
        /// The list contains -1 twice, so checks with Contains work, but counting the entries would
        /// overcount.
        /// </summary>
        public static readonly List<int> NoQueryActions = new List<int>() { 101, -1, 1, 2, -1, -111 };
    }
}
