using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;



namespace Sollavo.Util.BaseTypes
{
    /// <summary>
	/// A ordered collection of one or more (possibly contiguous) DateRange objects with unique days.
	/// DateRanges are ordered from LatestRange to EarliestRange.
	/// </summary>
	public class DateRangeSet : CollectionBase, IFormattable, ICloneable
	{
        /// <summary>
        /// An empty DateRangeSet
        /// </summary>
        public static readonly DateRangeSet Empty = new DateRangeSet();
       
		/// <summary>
		/// Default empty constructor	
		/// </summary>
		public DateRangeSet() { }

        #region ADDERS
        /// <summary>
        /// Add a date to the set.
        /// </summary>
        /// <param name="date">The date to add</param>
		public virtual void Add(DateTime date)
		{
			// Ranges are kept latest first, so the scan stops at the first range the date adjoins
			// or comes after.
			for (int idx = 0; idx < this.Count; idx++)
			{
                DateRange rng = this[idx];
                if (rng.Adjoins(date))
				{
					// The stored range is widened in place, which is why nothing is written back
					// to the list.
					rng.ExpandTo(date);
					// Widening by one day can only make the next, earlier range adjacent, so a
					// single check is enough to keep ranges disjoint.
					if (idx < Count - 1)
					{
						DateRange next = this[idx + 1];
						if (DateRange.Adjoins(rng, next))
						{
							rng.ExpandTo(next.From);
							this.RemoveAt(idx + 1);
						}
					}
					return;
				}
				// The date is later than this range and does not touch it, so inserting in front
				// keeps the latest-first order.
				if (date > rng.To)
				{
					List.Insert(idx, new DateRange(date, date));
					return;
				}
			}
			// The date is earlier than every range, or the set is empty.
			List.Add(new DateRange(date, date));
		}

		/// <summary>
		/// Add a range of dates to the set
		/// </summary>
        /// <param name="newRange">The range to add</param>
        /// <param name="combine">Whether the range should be combined to any overlapping objects in the set (default: true)</param>
		public virtual void Add(DateRange newRange, bool combine = true)
		{
			for (int i = 0; i < Count; i++)
			{
                DateRange rng = this[i];

                // With combine false, the range is only positioned by its start and may overlap
                // existing ranges. The set then no longer holds unique days.
                if (combine && DateRange.Adjoins(rng, newRange))
                {
                    DateRange dr1 = (DateRange)List[i];
                    dr1 += newRange;
                    int nextRangeIdx = i;
                    // Earlier ranges are absorbed while they adjoin. The index does not move after
                    // a removal, because the next range shifts into that slot.
                    while (nextRangeIdx < Count - 1)
                    {
                        DateRange dr2 = (DateRange)List[nextRangeIdx + 1];
                        if (DateRange.Adjoins(dr1, dr2))
                        {
                            dr1 += dr2;
                            try
                            {
                                this.RemoveAt(nextRangeIdx + 1);
                            }
                            catch (Exception ex)
                            {
                                throw new Exception("nextRange does not exist " + this.Count, ex);
                            }
                        }
                        else
                        {
                            nextRangeIdx++;
                        }
                    }
                    // The result of += is written back, since the operator may return a different
                    // object.
                    List[i] = dr1;
                    return;
                }
                if (newRange.From > rng.To)
                {
                    List.Insert(i, newRange);
                    return;
                }
			}
			List.Add(newRange);
		}
		
		/// <summary>
		/// Add a collection of DateRanges to this set
		/// </summary>
        /// <param name="dateRanges">The set of DateRanges to add</param>
		public virtual void AddRange(ICollection dateRanges)
		{
			foreach (DateRange item in dateRanges)
				Add(item);
		}

		/// <summary>
		/// PRIVATE
		/// </summary>
		public virtual void Insert(int index, DateRange value)
		{
			// Insertion by index is refused because only Add keeps the order and the merging
			// intact.
			throw new NotSupportedException("Use DateRangeSet.Add() for insertion");
		}
#endregion
        #region EXISTENCE
        /// <summary>
        /// Does the set contain a certain day
        /// </summary>
        /// <param name="day">The date to search</param>
        /// <returns>Whether this DateRangeSet contains the date specified</returns>
        public bool Contains(DateTime day)
        {
            foreach (DateRange rng in this)
            {
                if (rng.Contains(day)) return true;
            }
            return false;
        }
		/// <summary>
		/// Does the set contain a certain daterange
		/// </summary>
        /// <param name="value">The DateRange to search for</param>
        /// <param name="exact">Whether the range should be an exact match</param>
        /// <returns>Whether a matching date range could be found</returns>
        public virtual bool Contains(DateRange value, bool exact = false)
		{
			foreach (DateRange rng in this)
			{
				if (rng.Contains(value, exact)) return true;
			}
			return false;
		}
		/// <summary>
		/// Searches for the specified DateRange and returns the zero-based index of the first occurrence within the entire DateRangeSet. 
		/// </summary>
		/// <param name="value">The object to locate in the DateRangeSet</param>
        /// <returns>
		/// The zero-based index of the first occurrence of value within the DateRangeSet, if found; otherwise, –1. 
        /// </returns>
		public virtual int IndexOf(DateRange value)
		{
			return List.IndexOf(value);
		}
        #endregion
        /// <summary>
		/// Returns the range at the specified index.
		/// </summary>
		public virtual DateRange this[int index]
		{
			get
			{
				return (DateRange)List[index];
			}
        }
        /// <summary>
		/// Returns the range for the specified day.
		/// </summary>
        public DateRange this[DateTime day]
        {
            get
            {
                foreach (DateRange rng in this)
                {
                    if (rng.Contains(day)) return rng;
                }
                return DateRange.NullRange;
            }
        }

		public virtual void Remove(DateRange value)
		{
			List.Remove(value);
        }

        /// <summary>
        /// The number of days in this set
        /// </summary>
        /// <returns>The number of days in this set</returns>
        public int Days
		{
			get
			{
				if (List.Count == 0) 
                    return 0;
				else
				{
					int total = 0;
					// The sum counts each day once only because Add keeps ranges disjoint.
					foreach (DateRange ran in this) total += ran.Days;
					return total;
				}
			}
		}

        /// <summary>
		/// The number of days business days in this set
		/// </summary>
		/// <returns>The number of business days in this set</returns>
		public int BusinessDays
		{
			get
			{
				if (List.Count == 0) 
					return 0;
				else
				{
                    
					int total = 0;
					foreach (DateRange ran in this) total += ran.BusinessDays;
					return total;
				}
			}
		}

        /// <summary>
		/// The number of days in this set
		/// </summary>
		/// <returns>The number of days in this set</returns>
		public int DaysInclusive
		{
			get
			{
				if (List.Count == 0) 
					return 0;
				else
				{
					int total = 0;
					foreach (DateRange ran in this) total += ran.DaysInclusive;
					return total;
				}
			}
		}

		/// <summary>
		/// The latest day in the set
		/// </summary>
		/// <remarks>Returns the LatestRange.To</remarks>
		public DateTime Latest
		{
			get
			{
				if (List.Count == 0)
					throw new InvalidOperationException("DateRangeSet is empty");
				// Index 0 holds the latest range and the last index holds the earliest; an empty
				// set throws rather than returning a default.
				return this[0].To;
			}
		}

		/// <summary>
		/// The last day range in the set
		/// </summary>
		public DateRange LatestRange
		{
			get
			{
				if (List.Count == 0)
					throw new InvalidOperationException("DateRangeSet is empty");
				return this[0];
			}
		}

		/// <summary>
		/// The first day in the set
		/// </summary>
		/// <remarks>Returns the EarliestRange.From</remarks>
		public DateTime Earliest
		{
			get
			{
				if (List.Count == 0)
					throw new InvalidOperationException("DateRangeSet is empty");
				return this[List.Count - 1].From;
			}
		}

		/// <summary>
		/// The first day range in the set
		/// </summary>
		public DateRange EarliestRange
		{
			get
			{
				if (List.Count == 0)
					throw new InvalidOperationException("DateRangeSet is empty");
				return this[List.Count - 1];
			}
		}

		/// <summary>
		/// A collection containing all the days contained in this DateRangeSet order from most recent to earliest
		/// </summary>
		public List<DateTime> AllDates
		{
			get
			{
				List<DateTime> days = new List<DateTime>();
				foreach (object drObj in List)
				{
					DateRange dr = (DateRange)drObj;
					foreach (DateTime day in dr)
					{
						days.Add(day);
					}
				}
				return days;
			}
		}

		/// <summary>
		/// Returns true if and only if the specified object is a DateRangeSet object that contains the same days as this DateRangeSet
		/// </summary>
		/// <param name="o">The object to test for equality</param>
		/// <returns>Whether to objects are equal</returns>
		public override bool Equals(object o)
		{
			if (o == null || o.GetType() != this.GetType()) return false;
			DateRangeSet odrs = (DateRangeSet)o;
			if (odrs.Count != this.Count) return false;
			for (int i = 0; i < this.Count; i++)
			{
				// Ranges are compared by position. Two sets are equal when they were merged into
				// the same ranges, which Add guarantees for the same days.
				if (!odrs[i].Equals(this[i])) return false;
			}
			return true;
		}

		/// <summary>
		/// Returns this objects HashCode.
		/// </summary>
        /// <returns>A hashcode</returns>
		public override int GetHashCode()
		{
            int hash = this.Count.GetHashCode();
			for (int i = 0; i < this.Count; i++)
			{
				// The weighted sum ignores order; Equals is what checks the positions.
				hash += 7 * this[i].GetHashCode();
 			}
			return hash;
		}

		/// <summary>
		/// Create a Deep Copy of this object.
		/// </summary>
        /// <returns>A deep copy</returns>
		public object Clone()
		{
			DateRangeSet copy = new DateRangeSet();
			foreach (DateRange rng in this)
			{
				// Re-adding through Add rebuilds the order and merging in the copy.
				copy.Add((DateRange)rng.Clone() , true);
			}
			return copy;
		}

		/// <summary>
		/// Merges (actually appends) the DateRanges in this date range set.
        /// With ignore weekends true a range ending on a Friday is extended over the following weekend.
		/// </summary>
		public DateRangeSet Merge(bool ignoreWeekends = false)
		{
			DateRangeSet set = new DateRangeSet();
			// This walks from the earliest range to the latest, building a fresh set of copies.
			for (int i = this.Count - 1; i >=0 ; i--)
            {
                DateRange rng = new DateRange(this[i].From, this[i].To);

                if (ignoreWeekends)
                {
                    // A Friday end is stretched to Sunday, so a range starting the following
                    // Monday adjoins it and merges. With i > 0, the latest range is never
                    // stretched.
                    if (rng.To.DayOfWeek == DayOfWeek.Friday && i > 0)
                    {
                        rng.ExpandTo(rng.To.AddDays(2));
                    }
                }
                set.Add(rng, true);
            }
			return set;
		}

		/// <summary>
		/// Format the set of dates accoring to some format definition
		/// </summary>
        /// <param name="format">The format to use</param>
        /// <param name="formatProvider">The format provider (locale?)</param>
		/// <returns>The string</returns>
		public string ToString(string format, IFormatProvider formatProvider)
		{
			StringBuilder sb = new StringBuilder();
			foreach (DateRange dr in this)
			{
				sb.AppendFormat("[{0}]", dr);	
			}
			return sb.ToString();
		}


        /// <summary>
        /// Add two DateRangeSets
        /// </summary>
		/// <param name="bdr1">Base Daterange</param>
		/// <param name="bdr2">Rhs Daterange</param>
		/// <returns>The sum of the DateRangeSets</returns>
		public static DateRangeSet operator +(DateRangeSet bdr1, DateRangeSet bdr2)
		{
			// The left operand is cloned and the right one's ranges are cloned, so neither operand
			// is changed.
			DateRangeSet dr = (DateRangeSet)bdr1.Clone();
			foreach (DateRange bsdr in bdr2)
			{
				dr.Add((DateRange)bsdr.Clone(), true);
			}
            return dr;
		}

        /// <summary>
        /// Subtract one DateRangeSet from another
        /// </summary>
		/// <param name="bdr1">DateRangeSet to subtract from</param>
		/// <param name="bdr2">DateRange to subtract</param>
		/// <returns>The subtraction</returns>
		public static DateRangeSet operator -(DateRangeSet bdr1, DateRangeSet bdr2)
		{
			DateRangeSet result = new DateRangeSet();
            // A null or empty subtrahend returns a copy of the left side.
            if (bdr2 == null || bdr2.Count == 0)
            {
                return bdr1.Clone() as DateRangeSet;
            }
			foreach (DateRange dr1 in bdr1)
			{
				DateRange result2 = dr1.Clone() as DateRange;
				foreach (DateRange dr2 in bdr2)
				{
					if (DateRange.Overlaps(result2, dr2) && DateRange.Adjoins(result2, dr2))
					{
						// One part of the cut is stored in the result. The other is carried on and
						// cut by the remaining subtrahend ranges.
						DateRangePair parts = DateRange.Split(result2, dr2);
                        if (parts.Right != DateRange.NullRange) result.Add(parts.Right, true);
						result2 = parts.Left;
                        if (result2 == DateRange.NullRange) break;
					}
				}
				if (result2 != DateRange.NullRange) result.Add(result2, true);
			}
			// An empty result is a copy of Empty, so adding to it leaves the shared Empty alone.
			if (result.Count == 0) return DateRangeSet.Empty.Clone() as DateRangeSet;
			else return result;
		}

        /// <summary>
        /// Subtract one daterange from another
        /// </summary>
        /// <param name="bdr1">The base</param>
        /// <param name="dr">The range to subtract</param>
        /// <returns>The subtraction</returns>
        public static DateRangeSet operator -(DateRangeSet bdr1, DateRange dr)
        {
			DateRangeSet rhs = new DateRangeSet();
			rhs.Add(dr, true);
			return bdr1 - rhs;
        }

		/// <summary>
		/// Subtract a DateRangeSet from a DateRange
		/// </summary>
        /// <param name="dr">The initial DateRange</param>
        /// <param name="bdr2">The DateRangeSet to subtract</param>
        /// <returns>The subtraction</returns>
        public static DateRangeSet operator -(DateRange dr, DateRangeSet bdr2)
        {
            // The collection initializer calls Add(dr, true).
            DateRangeSet drls = new DateRangeSet() { { dr, true } };
            return drls - bdr2;
        }

		/// <summary>
		/// Return the intersection of a DateRangeSet and a DateRange
		/// </summary>
        /// <param name="rs">The DateRangeSet</param>
        /// <param name="r">The DateRange to intersect with</param>
        /// <returns>The Intersection</returns>
        public static DateRangeSet Intersection(DateRangeSet rs, DateRange r)
		{
			DateRangeSet final = new DateRangeSet();
			foreach (DateRange rsr in rs)
			{
                DateRange parts = DateRange.Intersection(rsr, r) ;
				// Ranges that do not meet r are skipped, so only the overlapping parts are
				// collected and merged.
				if (parts != null && parts != DateRange.NullRange)
				{
					final.Add(parts, true);
				}
			}
			if (final.Count == 0) return DateRangeSet.Empty.Clone() as DateRangeSet;
			else return final;

		}

        /// <summary>
        /// Get the enumerator for this range
        /// </summary>
		/// <returns>The enumerator</returns>
		public virtual Enumerator GetEnumerator()
		{
			// Returning the typed Enumerator lets foreach yield DateRange without casts.
			return new Enumerator(this);
		}

		#region "Enumerator"

		/// <summary>
		/// Simple iterator for DateRangeSet that returns strongly typed DateRange items.
		/// </summary>
        public class Enumerator : System.Collections.IEnumerator
		{
            private System.Collections.IEnumerator wrapped;
            
            /// <summary>
			/// Constructor, creates a collection from which this instance is an iterator
			/// </summary>
            /// <param name="collection"></param>
			public Enumerator(DateRangeSet collection)
			{
				// The cast reaches CollectionBase's own enumerator over the stored list rather
				// than this class's GetEnumerator, which would create another wrapper.
				this.wrapped = ((System.Collections.CollectionBase)collection).GetEnumerator();
			}
			
            
			/// <summary>
			/// Assess the current object
			/// </summary>
			public DateRange Current
			{
				get
				{
					return (DateRange)(wrapped.Current);
				}
			}

			/// <summary>
			/// PRIVATE
			/// </summary>
            object System.Collections.IEnumerator.Current
			{
				get
				{
					return (DateRange)(wrapped.Current);
				}
			}

			/// <summary>
			/// Move to the next object
			/// </summary>
			public bool MoveNext()
			{
				return wrapped.MoveNext();
			}
			
            /// <summary>
			/// Reset to the initial position
			/// </summary>
			public void Reset()
			{
				wrapped.Reset();
			}
		}
		#endregion
	}
}
