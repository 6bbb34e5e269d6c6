using System;
using System.Collections;
using System.Collections.Generic;

namespace Sollavo.Util.BaseTypes
{
    /// <summary>
    /// A range of whole days, with both ends in. Enumerating it gives its days latest first, the
    /// order DateRangeSet keeps.
    /// </summary>
    [Serializable]
    public class DateRange : IEnumerable<DateTime>, ICloneable
    {
        /// <summary>
        /// Stands for "no range", where a split or an intersection leaves nothing.
        /// </summary>
        public static readonly DateRange NullRange = new DateRange(DateTime.MinValue, DateTime.MinValue);

        private static readonly BusinessDateHelper s_businessDateHelper = new BusinessDateHelper(false);

        private DateTime m_from;
        private DateTime m_to;

        /// <summary>
        /// The two days may come in either order; the earlier one is From.
        /// </summary>
        public DateRange(DateTime from, DateTime to)
        {
            m_from = (from <= to ? from : to).Date;
            m_to = (from <= to ? to : from).Date;
        }

        public DateTime From
        {
            get { return m_from; }
        }

        public DateTime To
        {
            get { return m_to; }
        }

        /// <summary>
        /// The days from From to To, not counting From.
        /// </summary>
        public int Days
        {
            get { return (m_to - m_from).Days; }
        }

        /// <summary>
        /// The days from From to To, both counted.
        /// </summary>
        public int DaysInclusive
        {
            get { return Days + 1; }
        }

        /// <summary>
        /// The days in the range that are not a Saturday or a Sunday.
        /// </summary>
        public int BusinessDays
        {
            get
            {
                int count = 0;
                foreach (DateTime day in this)
                {
                    if (s_businessDateHelper.isBusinessDay(day)) count++;
                }
                return count;
            }
        }

        /// <summary>
        /// True where the day is in the range or next to one of its ends.
        /// </summary>
        public bool Adjoins(DateTime day)
        {
            day = day.Date;
            return day >= m_from.AddDays(-1) && day <= m_to.AddDays(1);
        }

        /// <summary>
        /// True where the two ranges share a day or touch end to end.
        /// </summary>
        public static bool Adjoins(DateRange first, DateRange second)
        {
            return first.m_from <= second.m_to.AddDays(1) && second.m_from <= first.m_to.AddDays(1);
        }

        /// <summary>
        /// True where the two ranges share at least one day.
        /// </summary>
        public static bool Overlaps(DateRange first, DateRange second)
        {
            return first.m_from <= second.m_to && second.m_from <= first.m_to;
        }

        /// <summary>
        /// Widens this range in place so that it holds the day.
        /// </summary>
        public void ExpandTo(DateTime day)
        {
            day = day.Date;
            if (day < m_from) m_from = day;
            if (day > m_to) m_to = day;
        }

        public bool Contains(DateTime day)
        {
            day = day.Date;
            return day >= m_from && day <= m_to;
        }

        /// <summary>
        /// With exact, the range must have the same ends; otherwise it must lie within this one.
        /// </summary>
        public bool Contains(DateRange range, bool exact)
        {
            if (exact) return Equals(range);
            return range.m_from >= m_from && range.m_to <= m_to;
        }

        /// <summary>
        /// The days both ranges hold, or NullRange where they share none.
        /// </summary>
        public static DateRange Intersection(DateRange first, DateRange second)
        {
            if (!Overlaps(first, second)) return NullRange;
            return new DateRange(first.m_from > second.m_from ? first.m_from : second.m_from,
                                 first.m_to < second.m_to ? first.m_to : second.m_to);
        }

        /// <summary>
        /// Cuts the range cut out of range: Right is what is left after it, Left what is left
        /// before it, each NullRange where nothing is left.
        /// </summary>
        public static DateRangePair Split(DateRange range, DateRange cut)
        {
            DateRange left = range.m_from < cut.m_from ? new DateRange(range.m_from, cut.m_from.AddDays(-1)) : NullRange;
            DateRange right = range.m_to > cut.m_to ? new DateRange(cut.m_to.AddDays(1), range.m_to) : NullRange;
            return new DateRangePair(left, right);
        }

        /// <summary>
        /// The range from the earlier start to the later end of the two.
        /// </summary>
        public static DateRange operator +(DateRange first, DateRange second)
        {
            return new DateRange(first.m_from < second.m_from ? first.m_from : second.m_from,
                                 first.m_to > second.m_to ? first.m_to : second.m_to);
        }

        public object Clone()
        {
            return new DateRange(m_from, m_to);
        }

        public IEnumerator<DateTime> GetEnumerator()
        {
            for (DateTime day = m_to; day >= m_from; day = day.AddDays(-1))
            {
                yield return day;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public override bool Equals(object obj)
        {
            DateRange other = obj as DateRange;
            return other != null && other.m_from == m_from && other.m_to == m_to;
        }

        public override int GetHashCode()
        {
            return m_from.GetHashCode() ^ (m_to.GetHashCode() * 31);
        }

        public override string ToString()
        {
            return m_from.ToString("yyyy-MM-dd") + " - " + m_to.ToString("yyyy-MM-dd");
        }
    }

    /// <summary>
    /// The two parts that DateRange.Split leaves.
    /// </summary>
    public class DateRangePair
    {
        public DateRangePair(DateRange left, DateRange right)
        {
            Left = left;
            Right = right;
        }

        public DateRange Left { get; private set; }

        public DateRange Right { get; private set; }
    }
}
