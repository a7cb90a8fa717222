/*
 * Parses group-by text into trimmed terms and renders them as a clause with a leading space, empty
 * when no term remains.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace MidaLia.dao
{
    public class GroupBy
    {
        readonly List<string> _groups = new List<string>();

        public GroupBy()
        {
        }

        public GroupBy(string groupText)
        {
            // Null counts as empty; "Group By a, ,b" drops its keyword and the blank term, leaving
            // a and b.
            groupText = Regex.Replace(groupText ?? "", @"^\s*group\s*by\s*", "", RegexOptions.IgnoreCase);
            _groups.AddRange(groupText.Split(',').Select(x => x.Trim()).Where(x => x.Length > 0));
        }

        public override string ToString()
        {
            if (_groups.Count < 1) return "";
            return " group by " + string.Join(",", _groups);
        }
    }
}
