using System;
using System.Collections;

namespace Sollavo.Util.BaseTypes
{
	/// <summary>
	/// A date range that can be "negated" meaning you can get the ascending range from some day or the descending range to that day.
	/// A number of negatable static instances are provided for various periods of time e.g. <code>DateRangePeriod.OneMonth.getToDateRange(DateTime.Today)</code>
	/// Month, quarter, half-year and year to date periods are available as DateRangePeriod.MTD, QTD, HTD and YTD:
	/// DateRange range = DateRangePeriod.YTD.getToDateRange(DateTime.Today);
	/// </summary>
	[Serializable]
	public class DateRangePeriod
	{
        /// <summary>
        /// Factory method to create an appropriate DateRangePeriod from a string. 
        /// </summary>
        /// <remarks>
        /// If the string does not parse into one of the pre-existing DateRangePeriods then a new one will be created.
        /// </remarks>
        /// <param name="period">A string representation of a DateRangePeriod in the form "n quantum"</param>
        /// <returns>
        /// The DateRangePeriod object
        /// </returns>
        /// <exception cref="ArgumentException">If the string is not parsable in to a DateRangePeriod</exception>
        public static DateRangePeriod Parse(string period)
        {
            // A null or empty string returns null rather than throwing.
            DateRangePeriod result = null;
            if (!string.IsNullOrEmpty(period))
            {
                period = period.Trim();
                // Names match case-insensitively, so "one month" returns the OneMonth instance
                // before any "n unit" parsing is tried.
                result = findByName(period);
                if (result == null)
                {
                    try
                    {
                        char[] sep = { ' ' };
                        // RemoveEmptyEntries lets several spaces separate the amount from the
                        // unit. For example, "3  Months" splits into the tokens "3" and "Months".
                        string[] tokens = period.Split(sep, System.StringSplitOptions.RemoveEmptyEntries);
                        if ( tokens.Length == 2 )
                        {
                            int amount = Int32.Parse(tokens[0]);
                            string quantum = tokens[1];
                            // Only the first letter of the unit counts, so "3 Months" becomes 3
                            // Quantum.Months. A letter the TimeSpan constructor does not know
                            // falls back to days.
                            TimeSpan ts = new TimeSpan(amount, quantum);
                            result = Parse(ts);
                            if (result == null)
                            {
                                result = new DateRangePeriod(ts);
                            }
                        }
                        else throw new ArgumentException("Invalid number of tokens " + tokens.Length);
                    }
                    catch (Exception ex)
                    {
                        // Every failure is rethrown as ArgumentException with the original as the
                        // inner exception. This includes a wrong token count, a non-numeric amount
                        // and an amount too large for Int32.Parse.
                        throw new ArgumentException("Unable to parse date range period " + period, ex);
                    }
                }
            }
            return result;
        }

        public static DateRangePeriod Parse(TimeSpan ts)
        {
            // Lookup is by amount and quantum, not by name. "1 Q" finds OneQuarter, but "3 M"
            // finds ThreeMonths, even though both cover three months. The lock makes the lookup and
            // the creation one step, so two threads cannot both create the same span.
            lock ( s_chartPeriods )
            {
                for (int i = 0; i < s_chartPeriods.Count; i++)
                {
                    DateRangePeriod p = (DateRangePeriod)s_chartPeriods[i];
                    if (p.Span.Equals(ts)) return p;
                }
                // An unmatched span gets a new instance named by TimeSpan.ToString, e.g. "7 Days".
                // The constructor registers it in the shared list, so later lookups of the same
                // span reuse it.
                return new DateRangePeriod(ts);
            }
        }

        public const string ONE_DAY = "One Day";
        public const string TWO_DAYS = "Two Days";
		public const string ONE_WEEK = "One Week";
		public const string TWO_WEEKS = "Two Weeks";
		public const string THREE_WEEKS = "Three Weeks";
		public const string ONE_MONTH = "One Month";
		public const string THREE_MONTHS = "Three Months";
		public const string ONE_QUARTER = "One Quarter";
		public const string SIX_MONTHS = "Six Months";
		public const string ONE_YEAR = "One Year";
		public const string FIFTEEN_MONTHS = "Fifteen Months";
		public const string EIGHTEEN_MONTHS = "Eighteen Months";
		public const string TWO_YEARS = "Two Years";
		public const string THREE_YEARS = "Three Years";
		public const string FOUR_YEARS = "Four Years";
		public const string FIVE_YEARS = "Five Years";
		public const string TEN_YEARS = "Ten Years";
		public const string THIRTY_BUSINESS_DAYS = "Thirty BusinessDays";
		public const string PERIOD_MTD = "MTD";
		public const string PERIOD_QTD = "QTD";
		public const string PERIOD_HTD = "HTD";
		public const string PERIOD_YTD = "YTD";
		public const string PERIOD_CUSTOM = "Custom";

        [NonSerialized]
		private static ArrayList s_chartPeriods = new ArrayList();
		private string m_name;
		private DateTime m_toDate = DateTime.MinValue;
		private TimeSpan m_timeSpan;

		static DateRangePeriod()
		{
			InitialiseDateRangePeriods();
		}

        private DateRangePeriod(TimeSpan timeSpan) 
            : this(timeSpan.ToString(), timeSpan)
        {
        }
		/// <summary>
		/// Every instance is added to the shared list, and a name already present in any letter
		/// case makes this throw ArgumentException.
		/// </summary>
		private DateRangePeriod(string name, TimeSpan timeSpan)
		{
			m_name = name;
			m_timeSpan = timeSpan;
			// To starts as the day of construction. The range calculations below never read it;
			// they take the day as an argument.
			m_toDate = DateTime.Today;
			if ( findByName(name) != null )
			{
				throw new ArgumentException(string.Format("DateRangePeriod name {0} already exists!", name));
			}
            // The lock covers only the add; the duplicate-name check above and the lookups run
            // outside it.
            lock ( s_chartPeriods )
            {
                s_chartPeriods.Add(this);
            }
		}

		public static DateRangePeriod OneDay = null;
        public static DateRangePeriod TwoDays = null;
        public static DateRangePeriod OneWeek = null;
		public static DateRangePeriod TwoWeeks = null;
		public static DateRangePeriod ThreeWeeks = null;
		public static DateRangePeriod OneMonth = null;
		public static DateRangePeriod ThreeMonths = null;
		public static DateRangePeriod OneQuarter = null;
		public static DateRangePeriod SixMonths = null;
		public static DateRangePeriod FifteenMonths = null;
		public static DateRangePeriod EighteenMonths = null;
		public static DateRangePeriod OneYear = null;
		public static DateRangePeriod TwoYears = null;
		public static DateRangePeriod ThreeYears = null;
		public static DateRangePeriod FourYears = null;
		public static DateRangePeriod FiveYears = null;
		public static DateRangePeriod TenYears = null;
		public static DateRangePeriod ThirtyBusinessDays = null;
		public static DateRangePeriod All = null;
		public static DateRangePeriod MTD = null;
		public static DateRangePeriod QTD = null;
		public static DateRangePeriod HTD = null;
		public static DateRangePeriod YTD = null;
		public static DateRangePeriod Custom = null;
		public static DateRangePeriod NULL = null;

		/// <summary>
		/// Clearing first lets this run again. Without the clear, the duplicate-name check in the
		/// constructor would throw for every predefined name. Rerunning replaces the static fields
		/// with new instances, so references taken earlier stop being reference-equal to them. All,
		/// Custom's siblings NULL and All are never assigned here and stay null.
		/// </summary>
		public static void InitialiseDateRangePeriods()
		{
            s_chartPeriods.Clear();
            // The business-day helper is created here so that ThirtyBusinessDays and any parsed "n
            // B" period have it when ranges are computed.
            s_businessDateHelper = new BusinessDateHelper(false);
            
            OneDay = new DateRangePeriod(ONE_DAY, new TimeSpan(1, Quantum.Days));
            TwoDays = new DateRangePeriod(TWO_DAYS, new TimeSpan(2, Quantum.Days));
            OneWeek = new DateRangePeriod(ONE_WEEK, new TimeSpan(1, Quantum.Weeks));
			TwoWeeks = new DateRangePeriod(TWO_WEEKS, new TimeSpan(2, Quantum.Weeks));
			ThreeWeeks = new DateRangePeriod(THREE_WEEKS, new TimeSpan(3, Quantum.Weeks));
			OneMonth = new DateRangePeriod(ONE_MONTH, new TimeSpan(1, Quantum.Months));
			ThreeMonths = new DateRangePeriod(THREE_MONTHS, new TimeSpan(3, Quantum.Months));
			OneQuarter = new DateRangePeriod(ONE_QUARTER, new TimeSpan(1, Quantum.Quarter));
			SixMonths = new DateRangePeriod(SIX_MONTHS, new TimeSpan(6, Quantum.Months));
			OneYear = new DateRangePeriod(ONE_YEAR, new TimeSpan(1, Quantum.Years));
			FifteenMonths = new DateRangePeriod(FIFTEEN_MONTHS, new TimeSpan(15, Quantum.Months));
			EighteenMonths = new DateRangePeriod(EIGHTEEN_MONTHS, new TimeSpan(18, Quantum.Months));
			TwoYears = new DateRangePeriod(TWO_YEARS, new TimeSpan(2, Quantum.Years));
			ThreeYears = new DateRangePeriod(THREE_YEARS, new TimeSpan(3, Quantum.Years));
			FiveYears = new DateRangePeriod(FIVE_YEARS, new TimeSpan(5, Quantum.Years));
			FourYears = new DateRangePeriod(FOUR_YEARS, new TimeSpan(4, Quantum.Years));
			TenYears = new DateRangePeriod(TEN_YEARS, new TimeSpan(10, Quantum.Years));
			ThirtyBusinessDays = new DateRangePeriod(THIRTY_BUSINESS_DAYS, new TimeSpan(30, Quantum.BusinessDays));
			MTD = new DateRangePeriod(PERIOD_MTD, new TimeSpan(1, Quantum.MTD));
			QTD = new DateRangePeriod(PERIOD_QTD, new TimeSpan(1, Quantum.QTD));
			HTD = new DateRangePeriod(PERIOD_HTD, new TimeSpan(1, Quantum.HTD));
			YTD = new DateRangePeriod(PERIOD_YTD, new TimeSpan(1, Quantum.YTD));
			Custom = new DateRangePeriod(PERIOD_CUSTOM, new TimeSpan(1, Quantum.Custom));
		}

		public string Name
		{
			get
			{
				return m_name;
			}
		}
		public DateTime To
		{
			get
			{
				return m_toDate;
			}
			set
			{
				m_toDate = value;
			}
		}


		/// <summary>
		/// This is recomputed against today on every read, so the value changes at midnight.
		/// </summary>
		public DateRange DateRange
		{
			get
			{
				return this.getToDateRange( DateTime.Today );
			}
		}

		public TimeSpan Span
		{
			get
			{
				return m_timeSpan;
			}
		}

		public DateRange getToDateRange(DateTime toDate)
		{
			return this.getToDateRange(toDate, true);
		}

		/// <summary>
		/// The start is counted back from toDate by the span, and both ends are kept. OneMonth to
		/// 15 Mar gives 15 Feb to 15 Mar; with fromDateInclusive false it gives 16 Feb to 15 Mar.
		/// </summary>
		public DateRange getToDateRange(DateTime toDate, bool fromDateInclusive)
		{
			DateTime fromDate = this.addTimeSpan(toDate, m_timeSpan, true);
			if (!fromDateInclusive)
			{
				fromDate = fromDate.AddDays(1); 
			}
			return new DateRange(fromDate, toDate);
		}

		/// <summary>
		/// Counting forward, the end is pulled back one day so the range covers exactly the span:
		/// OneWeek from 1 Mar gives 1 Mar to 7 Mar.
		/// </summary>
		public DateRange getFromDateRange(DateTime fromDate)
		{
			DateTime toDate = this.addTimeSpan(fromDate, m_timeSpan, false);
			toDate = toDate.AddDays(-1);
			return new DateRange(fromDate, toDate);
		}

		/// <summary>
		/// AddMonths clamps to the month's last day. OneMonth from 31 Jan 2021 lands on 28 Feb,
		/// which gives 28 days.
		/// </summary>
		public int getDaysFrom(DateTime fromDate)
		{
			return (addTimeSpan(fromDate, m_timeSpan, false) - fromDate).Days;
		}

		public int getDaysTo(DateTime toDate)
		{
			DateTime fromDate = addTimeSpan(toDate, m_timeSpan, true);
			return (toDate - fromDate).Days;
		}

		public override string ToString()
		{
			return m_name;
		}

		/// <summary>
		/// This is the live shared list, not a copy, and it also holds periods created by Parse.
		/// </summary>
		public static ICollection DateRangePeriods
		{
			get
			{
				return s_chartPeriods;
			}
		}

		/// <summary>
		/// Unlike findByName, an unknown name in the form "n unit" creates and registers a new
		/// period. An unparsable name throws ArgumentException, and null returns null.
		/// </summary>
		public static DateRangePeriod FindByName(string name)
		{
			return Parse(name);
		}

		private static DateRangePeriod findByName(string name)
		{
            // ToLower uses the current culture for both sides of the comparison.
            string dname = name.ToLower();
			for (int i = 0; i < s_chartPeriods.Count; i++)
			{
                if (((DateRangePeriod)s_chartPeriods[i]).Name.ToLower() == dname)
				{
					return (DateRangePeriod)s_chartPeriods[i];
				}
			}
			return null;
		}

		/// <summary>
		/// The various quantums for which a date range can be calculated.
		/// </summary>
        [Serializable]
        public enum Quantum
        {
            /// <summary>
            /// TimeSpan is in days
            /// </summary>
            Days=0,
            /// <summary>
            /// TimeSpan is in weeks
            /// </summary>
            Weeks=1, 
            /// <summary>
            /// TimeSpan is in months
            /// </summary>
            Months=2, 
            /// <summary>
            /// TimeSpan is in quarters
            /// </summary>
            Quarter=3, 
            /// <summary>
            /// TimeSpan is in years
            /// </summary>
            Years=4, 
            /// <summary>
            /// TimeSpan is in working days
            /// </summary>
            BusinessDays=5, 
            /// <summary>
            /// TimeSpan is month to date
            /// </summary>
            MTD=6, 
            /// <summary>
            /// TimeSpan is quarter to date
            /// </summary>
            QTD=7,
            /// <summary>
            /// TimeSpan is year to date
            /// </summary>
            YTD=8,
            /// <summary>
            /// TimeSpan is half a year to date
            /// </summary>
			HTD=9,
            /// <summary>
            /// TimeSpan is a custom range
            /// </summary>
            Custom = 10
        }

		/// <summary>
		/// Structure for holding amounts of time
		/// Provides some useful constants and comparision facilites
		/// </summary>
        [Serializable]
        public struct TimeSpan
		{
			public static TimeSpan DAY = new TimeSpan(1, Quantum.Days);
			public static TimeSpan WEEK = new TimeSpan(1, Quantum.Weeks);
			public static TimeSpan MONTH = new TimeSpan(1, Quantum.Months);
			public static TimeSpan QUARTER = new TimeSpan(3, Quantum.Months);
			/// <summary>
			/// YEAR is 12 Months and QUARTER is 3 Months. They are not Equal to 1 Years or 1
			/// Quarter, so Parse(YEAR) does not find OneYear.
			/// </summary>
			public static TimeSpan YEAR = new TimeSpan(12, Quantum.Months);

			private int amount;
			private Quantum quantum;


			/// <summary>
			/// Default TimeSpan constructor
			/// </summary>
			/// <param name="amount">Amount in Days</param>
			public TimeSpan(int amount) : this(amount, Quantum.Days) { }
            /// <summary>
            /// Default TimeSpan constructor
            /// </summary>
            /// <param name="quantum">TimeSpan of the quantum only</param>
			public TimeSpan(Quantum quantum) : this(1, quantum) { }
			/// <summary>
			/// Default constructor
			/// </summary>
			/// <param name="_amount">Amount of time</param>
			/// <param name="_quantum">Unit of Time</param>
			public TimeSpan(int _amount, Quantum _quantum)
			{
				amount = _amount;
				quantum = _quantum;
			}/// <summary>
			/// Default constructor
			/// </summary>
			/// <param name="_amount">Amount of time</param>
			/// <param name="_quantum">String representation of the unit of time. D,W,M,Q,Y,B</param>
			public TimeSpan(int _amount, string _quantum)
			{
				amount = _amount;
				// A null unit throws on ToUpper, and an empty one throws on the index below.
				_quantum = _quantum.ToUpper();
				// only need first char
                switch (_quantum[0])
                {
                    case 'D': quantum = Quantum.Days; break;
                    case 'W': quantum = Quantum.Weeks; break;
                    case 'M': quantum = Quantum.Months; break;
                    case 'Q': quantum = Quantum.Quarter; break;
                    case 'Y': quantum = Quantum.Years; break;
                    case 'B': quantum = Quantum.BusinessDays; break;
                    default: quantum = Quantum.Days; break;
				}
			}

			/// <summary>
			/// Amount of time in unit given by Quantum
			/// </summary>
			public int Amount
			{
				get
				{
					return amount;
				}
			}
			/// <summary>
			/// Unit of time
			/// </summary>
			public Quantum Quantum
			{
				get
				{
					return quantum;
				}
			}

			#region Overloads
			public static TimeSpan operator*(TimeSpan timespan, int multiple) 
				{
					return multiple * timespan;
				}
			/// <summary>
			/// Only the amount is scaled, so 2 * WEEK gives 2 Weeks. The multiplication is
			/// unchecked by default and wraps on overflow.
			/// </summary>
			public static TimeSpan operator*(int multiple, TimeSpan timeSpan) 
				{
					return new TimeSpan(timeSpan.amount * multiple, timeSpan.quantum); 
				}
			#endregion

			#region Overrides
			public override bool Equals(object obj)
			{
                // Only a TimeSpan argument is accepted; the unboxing cast throws for null or any
                // other type.
                TimeSpan ts = (TimeSpan)obj;
				return quantum == ts.quantum && amount == ts.amount;
			}
			public override int GetHashCode()
			{
				// Enum hashes are their integer values, so different pairs can collide: 2 Days and
				// 1 Weeks both give 2. Equals still tells them apart.
				return quantum.GetHashCode() + amount.GetHashCode();
			}
			public override string ToString()
			{
                return this.Amount.ToString() + " " + this.Quantum.ToString();
			}
			#endregion
        }

        [NonSerialized]
        private static BusinessDateHelper s_businessDateHelper = null;
		private DateTime addTimeSpan(DateTime dateTime, TimeSpan timeSpan, bool negate)
		{
			// negate chooses the direction, with true counting back into the past.
			int amount = negate ? -timeSpan.Amount : timeSpan.Amount;
			DateRangePeriod.Quantum quantum = timeSpan.Quantum;

            switch(quantum)
            {
				case Quantum.Days:
					return dateTime.AddDays(amount);
				case Quantum.Weeks:
					// Weeks are a fixed 7 days. Months, quarters and years go through AddMonths,
					// which clamps: 31 May minus 3 months gives the last day of February.
					return dateTime.AddDays(amount * 7);
				case Quantum.Months:
					return dateTime.AddMonths(amount);
				case Quantum.Quarter:
					return dateTime.AddMonths(amount*3);
				case Quantum.Years:
					return dateTime.AddMonths(amount*12);
				// The to-date quanta ignore both amount and negate and return the first day of the
				// period that contains dateTime.
				case Quantum.MTD:
					return new DateTime(dateTime.Year, dateTime.Month, 1);
				case Quantum.QTD:
					// For August, ceil(8/3) = 3, and (3 - 1) * 3 + 1 = 7, so this returns 1 July.
					int qtr = ((int)Math.Ceiling(Convert.ToDouble(dateTime.Month) / 3) - 1) * 3 + 1;
					return new DateTime(dateTime.Year, qtr, 1);
				case Quantum.HTD:
					// For August, ceil(8/6) = 2, which gives month 7; any month from 1 to 6 gives
					// month 1.
					int hlf = ((int)Math.Ceiling(Convert.ToDouble(dateTime.Month) / 6) - 1) * 6 + 1;
					return new DateTime(dateTime.Year, hlf, 1);
				case Quantum.YTD:
					return new DateTime(dateTime.Year, 1, 1);
				case Quantum.BusinessDays:
                    // The helper gets the unsigned amount together with the negate flag, not a
                    // signed amount.
                    return s_businessDateHelper.getValidBusinessDate(dateTime, timeSpan.Amount, negate);
				// Custom and any other quantum leave the date unchanged, so its range is the
				// single given day.
				default:
					return dateTime;
			}
		}

		#region Overrides
		public override bool Equals(object obj)
		{
			// Equality compares the ranges ending today, not names or spans. OneQuarter and
			// ThreeMonths are always equal. MTD and OneDay are equal only on the 2nd of a month,
			// when both cover the 1st to the 2nd.
			DateRangePeriod p = obj as DateRangePeriod;
            if (p != null)
            {
                return (this.DateRange.From.Equals(p.DateRange.From) && this.DateRange.To.Equals(p.DateRange.To));
            }
            return false;
		}
		public override int GetHashCode()
		{
			return this.DateRange.GetHashCode();
		}
        #endregion
	}
}
