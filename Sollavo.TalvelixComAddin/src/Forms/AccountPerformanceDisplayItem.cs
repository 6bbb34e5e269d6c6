/*
 * Wraps a RankMaximum so a list can show it by label. The label comes from AddinHelper's display
 * name: a name of "None" shows as "<Default>", and a leading "Top By" or "Bottom By" is removed.
 */
using Sollavo.LorvaLio.DataModel;

namespace Sollavo.TalvelixComAddin.Forms
{
    public class AccountPerformanceDisplayItem
    {
        private const string TOP_BY = "Top By";
        private const string BOTTOM_BY = "Bottom By";
        private RankMaximum m_rankMaximum;

        public AccountPerformanceDisplayItem(RankMaximum rank)
        {
            m_rankMaximum = rank;
        }

        public RankMaximum RankMaximum
        {
            get { return m_rankMaximum; }
            set { m_rankMaximum = value; }
        }

        public override string ToString()
        {
            if (m_rankMaximum != null)
            {
                /* If the rank is 'None', this signifies a 'null' record in the list, this is only
                    * applicable for optional fields that do not implement default settings.
                    */
                string perfTypeName = AddinHelper.GetRankMaximumDisplayName(m_rankMaximum);
                // The match ignores case, so "NONE" or "none" also show as "<Default>".
                if (perfTypeName.Equals("None", System.StringComparison.InvariantCultureIgnoreCase))
                {
                    return "<Default>";
                }
                int len = 0;
                if (perfTypeName.StartsWith(TOP_BY, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    // The extra one also drops the separator after the prefix. For example, "Top
                    // By Revenue" (14 characters) gives len 7, and Substring(7, 7) yields
                    // "Revenue".
                    len = TOP_BY.Length + 1;
                }
                else if (perfTypeName.StartsWith(BOTTOM_BY, System.StringComparison.InvariantCultureIgnoreCase))
                {
                    len = BOTTOM_BY.Length + 1;
                }
                // Names with neither prefix stay as they are.
                if (len > 0)
                {
                    perfTypeName = perfTypeName.Substring(len, perfTypeName.Length - len);
                }
                return perfTypeName;
            }
            else
            {
                // With no rank set, this falls back to object's ToString, which gives the type's
                // full name.
                return base.ToString();
            }
        }
    }
}
