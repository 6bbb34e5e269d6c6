/*
 * Checks the date helpers: parsing named periods and the ranges they give, business-day stepping
 * that skips weekends, and DateRangeSet merging, set arithmetic, intersection and splitting. Every
 * date is built through D, so only month and day vary. Ranges are compared by value with
 * Assert.Equal, while shared instances such as DateRange.NullRange and the named periods are
 * compared by reference with Assert.Same.
 */
using System;
using Sollavo.Util.BaseTypes;
using Xunit;

namespace Sollavo.Tests
{
    public class DateRangeTests
    {
        static DateTime D(int month, int day)
        {
            return new DateTime(2021, month, day);
        }

        [Fact]
        public void PeriodIsParsedAndGivesItsRanges()
        {
            Assert.Same(DateRangePeriod.ThreeMonths, DateRangePeriod.Parse(" 3  Months"));
            Assert.Same(DateRangePeriod.OneMonth, DateRangePeriod.Parse("one month"));
            // A to-range ends on the given date and reaches back one month, so D(3, 15) gives D(2,
            // 15) to D(3, 15); passing false moves the start one day later, to D(2, 16).
            Assert.Equal(new DateRange(D(2, 15), D(3, 15)), DateRangePeriod.OneMonth.getToDateRange(D(3, 15)));
            Assert.Equal(new DateRange(D(2, 16), D(3, 15)), DateRangePeriod.OneMonth.getToDateRange(D(3, 15), false));
            Assert.Equal(new DateRange(D(3, 1), D(3, 7)), DateRangePeriod.OneWeek.getFromDateRange(D(3, 1)));
            Assert.Equal(new DateRange(D(7, 1), D(8, 20)), DateRangePeriod.QTD.getToDateRange(D(8, 20)));
            // The test expects 28 days from D(1, 31), not 31, so the count follows the calendar
            // month after the start rather than a fixed length.
            Assert.Equal(28, DateRangePeriod.OneMonth.getDaysFrom(D(1, 31)));
            Assert.Equal("5 Days", DateRangePeriod.Parse("5 Days").Name);
            Assert.Null(DateRangePeriod.Parse(""));
        }

        [Theory]
        [InlineData("Months")]
        [InlineData("x Months")]
        [InlineData("1 2 3")]
        public void UnparsablePeriodIsAnArgumentException(string text)
        {
            Assert.Throws<ArgumentException>(() => DateRangePeriod.Parse(text));
        }

        [Fact]
        public void BusinessDaysSkipWeekends()
        {
            // Friday 5 March 2021 back two business days is Wednesday 3 March; forward one is Monday 8 March.
            BusinessDateHelper helper = new BusinessDateHelper(false);
            Assert.Equal(D(3, 3), helper.getValidBusinessDate(D(3, 5), 2, true));
            Assert.Equal(D(3, 8), helper.getValidBusinessDate(D(3, 5), 1, false));
            Assert.Equal(new DateRange(D(2, 1), D(3, 15)), DateRangePeriod.ThirtyBusinessDays.getToDateRange(D(3, 15)));
            // For D(3, 5) to D(3, 11), Days is the plain difference, 6, DaysInclusive counts both
            // ends, 7, and BusinessDays leaves out the weekend in between, giving 5.
            Assert.Equal(5, new DateRange(D(3, 5), D(3, 11)).BusinessDays);
            Assert.Equal(6, new DateRange(D(3, 5), D(3, 11)).Days);
            Assert.Equal(7, new DateRange(D(3, 5), D(3, 11)).DaysInclusive);
        }

        [Fact]
        public void SetMergesTouchingRangesLatestFirst()
        {
            DateRangeSet set = new DateRangeSet();
            set.Add(new DateRange(D(3, 1), D(3, 5)));
            set.Add(new DateRange(D(3, 10), D(3, 12)));
            set.Add(D(3, 7));
            Assert.Equal("[2021-03-10 - 2021-03-12][2021-03-07 - 2021-03-07][2021-03-01 - 2021-03-05]", set.ToString(null, null));
            // D(3, 6) touches both D(3, 5) and D(3, 7), and D(3, 8) to D(3, 9) fills the last gap,
            // so every range collapses into one from D(3, 1) to D(3, 12).
            set.Add(D(3, 6));
            set.Add(new DateRange(D(3, 8), D(3, 9)));
            Assert.Single(set);
            Assert.Equal(new DateRange(D(3, 1), D(3, 12)), set[0]);
            Assert.Equal(D(3, 12), set.AllDates[0]);
            Assert.Equal(12, set.AllDates.Count);
            Assert.True(set.Contains(new DateRange(D(3, 2), D(3, 3))));
            // With true as the second argument, the same inner range is no longer reported as
            // contained.
            Assert.False(set.Contains(new DateRange(D(3, 2), D(3, 3)), true));
            Assert.Same(DateRange.NullRange, set[D(4, 1)]);
        }

        [Fact]
        public void SetsAreAddedSubtractedAndIntersected()
        {
            DateRangeSet whole = new DateRangeSet { { new DateRange(D(3, 1), D(3, 31)), true } };
            DateRangeSet holes = new DateRangeSet { { new DateRange(D(3, 10), D(3, 12)), true }, { new DateRange(D(3, 20), D(3, 31)), true } };

            DateRangeSet left = whole - holes;
            // Subtracting the holes leaves D(3, 1) to D(3, 9) and D(3, 13) to D(3, 19), latest
            // first; the tail from D(3, 20) is removed entirely.
            Assert.Equal("[2021-03-13 - 2021-03-19][2021-03-01 - 2021-03-09]", left.ToString(null, null));
            Assert.Equal(whole, left + holes);
            DateRangeSet none = holes - whole;
            // Adding to an empty result must not change the shared DateRangeSet.Empty, which the
            // next assertion checks; the same check follows the empty intersection below.
            none.Add(D(3, 1));
            Assert.Empty(DateRangeSet.Empty);
            Assert.Equal(whole, whole - DateRangeSet.Empty);

            DateRangeSet inter = DateRangeSet.Intersection(left, new DateRange(D(3, 5), D(3, 15)));
            Assert.Equal("[2021-03-13 - 2021-03-15][2021-03-05 - 2021-03-09]", inter.ToString(null, null));
            none = DateRangeSet.Intersection(left, new DateRange(D(4, 1), D(4, 2)));
            Assert.Empty(none);
            none.Add(D(3, 1));
            Assert.Empty(DateRangeSet.Empty);
        }

        [Fact]
        public void MergeIgnoringWeekendsJoinsFridayToMonday()
        {
            // Friday 5 March and Monday 8 March.
            DateRangeSet set = new DateRangeSet { D(3, 8), D(3, 5) };
            Assert.Equal(2, set.Merge().Count);
            // Merge(true) treats the weekend between Friday D(3, 5) and Monday D(3, 8) as no gap,
            // so the two days join into one range.
            Assert.Single(set.Merge(true));
        }

        [Fact]
        public void SplitLeavesWhatIsOutsideTheCut()
        {
            DateRangePair parts = DateRange.Split(new DateRange(D(3, 1), D(3, 31)), new DateRange(D(3, 10), D(3, 12)));
            Assert.Equal(new DateRange(D(3, 1), D(3, 9)), parts.Left);
            Assert.Equal(new DateRange(D(3, 13), D(3, 31)), parts.Right);
            // When the cut covers the whole range, nothing is left on either side, and both parts
            // are the shared NullRange.
            parts = DateRange.Split(new DateRange(D(3, 10), D(3, 12)), new DateRange(D(3, 1), D(3, 31)));
            Assert.Same(DateRange.NullRange, parts.Left);
            Assert.Same(DateRange.NullRange, parts.Right);
            // Ranges whose end and start fall on consecutive days adjoin without overlapping.
            Assert.True(DateRange.Adjoins(new DateRange(D(3, 1), D(3, 2)), new DateRange(D(3, 3), D(3, 4))));
            Assert.False(DateRange.Overlaps(new DateRange(D(3, 1), D(3, 2)), new DateRange(D(3, 3), D(3, 4))));
        }
    }
}
