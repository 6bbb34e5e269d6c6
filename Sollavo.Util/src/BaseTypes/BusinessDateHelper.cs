using System;

namespace Sollavo.Util.BaseTypes
{
    /// <summary>
    /// Counts business days, which skip Saturdays and Sundays.
    /// </summary>
    public class BusinessDateHelper
    {
        private readonly bool m_includeWeekends;

        /// <param name="includeWeekends">true counts every day as a business day</param>
        public BusinessDateHelper(bool includeWeekends)
        {
            m_includeWeekends = includeWeekends;
        }

        public bool isBusinessDay(DateTime day)
        {
            return m_includeWeekends || (day.DayOfWeek != DayOfWeek.Saturday && day.DayOfWeek != DayOfWeek.Sunday);
        }

        /// <summary>
        /// Moves amount business days from date, back into the past when negate is true. A date
        /// that is no business day is first moved to the nearest one in that direction.
        /// </summary>
        public DateTime getValidBusinessDate(DateTime date, int amount, bool negate)
        {
            int step = negate ? -1 : 1;
            while (!isBusinessDay(date)) date = date.AddDays(step);
            for (int i = 0; i < amount; i++)
            {
                do
                {
                    date = date.AddDays(step);
                } while (!isBusinessDay(date));
            }
            return date;
        }
    }
}
