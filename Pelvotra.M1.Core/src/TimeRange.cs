using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Pelvotra.M1.Core
{
    /// <summary>
    /// Defines a possible range between two times (referenced by timespans) to allow
    /// for multipola (non-linear) time ranges such as weekdays
    /// </summary>
    public class TimeRange
    {

        /// <summary>
        /// Enum to represent the Days of the week as a linear week with the first day being Monday and the
        /// last day being Sunday
        /// </summary>
        public enum EDay
        {
            /// <summary>
            /// Monday is 0
            /// </summary>
            Monday = 0,
            /// <summary>
            /// Tuesday is 1
            /// </summary>
            Tuesday = 1,
            /// <summary>
            /// Wednesday is 2
            /// </summary>
            Wednesday = 2,
            /// <summary>
            /// Thursday is 3
            /// </summary>
            Thursday = 3,
            /// <summary>
            /// Friday is 4
            /// </summary>
            Friday = 4,
            /// <summary>
            /// Saturday is 5
            /// </summary>
            Saturday = 5,
            /// <summary>
            /// Sunday is 6
            /// </summary>
            Sunday = 6
        }
        /// <summary>
        /// The timespan which represents the start time of the range
        /// </summary>
        private TimeSpan _start;

        /// <summary>
        /// The timespan which represents the end time of the range
        /// </summary>
        private TimeSpan _end;

        /// <summary>
        /// Constructor which represents a time range. An end which is not after the start is moved
        /// to the start's day, or to the following day.
        /// </summary>
        /// <param name="start">start timespan</param>
        /// <param name="end">end timespan</param>
        public TimeRange(TimeSpan start, TimeSpan end)
        {
            this._start = start;
            if (end <= start)
            {
                this._end = new TimeSpan(start.Days, end.Hours, end.Minutes, end.Seconds);
                if(_end < _start)
                    this._end = new TimeSpan(start.Days+1, end.Hours, end.Minutes, end.Seconds);
            }
            else
                this._end = end;
        }

        /// <summary>
        /// Start time getter/setter of the range
        /// </summary>
        public TimeSpan Start
        {
            get { return _start; }
            set
            {
                _start = value;
            }
        }

        /// <summary>
        /// Start time in the form of a datetime period
        /// </summary>
        [JsonIgnore]
        public DateTime StartDateTime
        {
            get
            {
                DateTime fixedDate = new DateTime(2007, 1, 1);
                return fixedDate + _start;
            }

            set
            {
                _start = new TimeSpan(_start.Days, value.Hour, value.Minute, value.Second);
                setEnd(_end);
            }
        }

        /// <summary>
        /// End time getter/setter of the range
        /// </summary>
        public TimeSpan End
        {
            get { return _end; }
            set
            {
                _end = value;
            }
        }

        /// <summary>
        /// End time in the form of a datetime period
        /// </summary>
        [JsonIgnore]
        public DateTime EndDateTime
        {
            get
            {
                DateTime fixedDate = new DateTime(2007, 1, 1);
                return fixedDate + _end;
            }
            set
            {
                setEnd(value.TimeOfDay);
            }
        }

        /// <summary>
        /// sets the end of the for the time range
        /// </summary>
        /// <param name="newValue">end time</param>
        private void setEnd(TimeSpan newValue)
        {
            this._end = new TimeSpan(_start.Days, newValue.Hours, newValue.Minutes, newValue.Seconds);
            if (this._end <= _start)
                this._end = new TimeSpan(_start.Days + 1, newValue.Hours, newValue.Minutes, newValue.Seconds);
        }

        /// <summary>
        /// Associates this time range with a given day
        /// </summary>
        [JsonIgnore]
        public int Day
        {
            set
            {
                _start = new TimeSpan(value, _start.Hours, _start.Minutes, _start.Seconds);
                setEnd(_end);
            }
            get
            {
                return _start.Days;
            }
        }
        /// <summary>
        /// Overridden toString implemnetation which shows the start time and end time
        /// as a readable string
        /// </summary>
        /// <returns> A string representing this time range w.r.t. it's timespans which represent time</returns>
        public override String ToString()
        {
            return this._start.ToString(@"dd\:hh\:mm") + " - " + this._end.ToString(@"dd\:hh\:mm");
        }

        /// <summary>
        /// Get's start time formatted as (dd:hh:mm)
        /// </summary>
        /// <returns>start time formatted as (dd:hh:mm)</returns>
        public String GetStartToString()
        {
            return this._start.ToString(@"dd\:hh\:mm");
        }

        /// <summary>
        /// Get's end time formatted as (dd:hh:mm)
        /// </summary>
        /// <returns>end time formatted as (dd:hh:mm)</returns>
        public String GetEndToString()
        {
            return this._end.ToString(@"dd\:hh\:mm");
        }
        /// <summary>
        /// Static method which returns a list of time ranges nicely formatted and readable
        /// </summary>
        /// <param name="trs">list of time ranges</param>
        /// <returns>A string representing this list of time ranges w.r.t. to timespans which represent time</returns>
        public static string ToString(List<TimeRange> trs)
        {
            string ret = "";
            foreach (TimeRange tr in trs)
                ret += tr.ToString() + "; ";
            return ret;
        }

        /// <summary>
        /// Sorts time range in ascending order by time from first to last
        /// </summary>
        /// <param name="tr">List a timeranges to sort</param>
        /// <returns>A list of timeranges sorted in ascending order by time</returns>
        public static List<TimeRange> SortAsc(List<TimeRange> tr)
        {
            List<TimeRange> ret = tr.Cast<TimeRange>().OrderBy(t => t.Start).ToList();
            return ret;
        }

        /// <summary>
        /// This normalizes a list of TimeRanges such that all ranges that are overlapping are combined.
        /// </summary>
        /// <param name="tr">List of time ranges in any sorted order</param>
        /// <returns>A TimeRange with all overlapping ranges repaired</returns>
        public static List<TimeRange> Normalize(List<TimeRange> tr)
        {
            List<TimeRange> ret = new List<TimeRange>();
            List<TimeRange> ignored = new List<TimeRange>();
            tr = tr.Select(t => new TimeRange(t.Start, t.End) { End = t.End }).ToList();

            // compare all ranges with any other range left in the list
            // that is disjoint in one range ends which exists in the other
            // range, and extend the current range to meet the other range

            // remove all entires that are subsumed by other ranges
            for (int i = 0; i < tr.Count; i++)
            {
                TimeRange t1 = tr[i];
                if (!ignored.Contains(t1))
                {
                    for (int j = i + 1; j < tr.Count; j++)
                    {
                        TimeRange t2 = tr[j];
                        if (t2.Start >= t1.Start && t2.End <= t1.End)
                        {
                            // t2 has been subsumed by t1
                            // we have to ignore t2 as it's already in another range
                            ignored.Add(t2);
                        }
                        else if (t2.Start >= t1.Start && t2.Start < t1.End && t2.End > t1.End)
                        {
                            // range t2 has a start which is between the end and the start
                            // of range t1 and therefore we'll extend t1 to the end of t2
                            // and ignore t2
                            t1.End = t2.End;
                            // we have to ignore t2 as it's already been subsumed
                            ignored.Add(t2);
                        }
                        else if (t2.Start == t1.End)
                        {
                            // range t2 is end adjacent to range t1
                            t1.End = t2.End;
                            ignored.Add(t2);

                        }
                    }
                }
            }
            // filter all time ranges by picking only the ones which were not ignored
            ret = tr.Cast<TimeRange>().Where(t => !ignored.Contains(t)).ToList();
            return ret;
        }

        /// <summary>
        /// Inverts a given time range such that all time that has not been covered by the given ranges is now 
        /// covered.
        /// </summary>
        /// <param name="tr">Time ranges to invert</param>
        /// <returns>Time ranges for all time which is not in the list of the given time ranges</returns>
        public static List<TimeRange> Invert(List<TimeRange> tr)
        {
            List<TimeRange> ret = new List<TimeRange>();
            TimeRange first = null, prev = null, curr = null;

            // normalize the given ranges
            List<TimeRange> sortedByStart = SortAsc(tr);
            List<TimeRange> normalizedTr = TimeRange.Normalize(sortedByStart);

            foreach (TimeRange t in normalizedTr)
            {

                // do we have a first time range, if we don't this must be the first
                // iteration of the loop, in this case we create a variable called first
                // which contains the range (used as a conclusion to the itnerated merges)
                // if this is not the first iteration of the loop, we merge the current
                // time range with the ealier time range that has been saved to get a pairwise 
                // merge behaviour
                if (first == null)
                    first = t;
                else
                {
                    curr = new TimeRange(prev.End, t.Start);
                    ret.Add(curr);
                }
                prev = t;
            }
            // if we have a list (potentially consisting of just one element), we close the set by making the inverted
            // ranges a closed set. This is done by creating a timrange from the last ranges end time to
            // the first elements start time a week later
            if (first != null && prev != null)
            {
                curr = new TimeRange(prev.End, new TimeSpan(first.Start.Days + 7, first.Start.Hours, first.Start.Minutes, first.Start.Seconds));
                ret.Add(curr);
            }

            return ret;
        }

        /// <summary>
        /// Given a timespan sees if this time span overlaps one of the given time ranges
        /// </summary>
        /// <param name="time">Timespan to compare</param>
        /// <param name="timeRanges">list of time ranges to check</param>
        /// <returns>time range which contains given time, null otherwise</returns>
        public static TimeRange GetTimeRangeWithin(TimeSpan time, List<TimeRange> timeRanges)
        {
            TimeSpan ts2 = new TimeSpan(7, 0, 0, 0) + time;
            foreach (TimeRange t in timeRanges)
            {
                if (time > t.Start && time < t.End)
                    return t;
                else if (ts2 > t.Start && ts2 < t.End)
                    return t;
            }
            return null;
        }

        /// <summary>
        /// Static method which given a datetime object and a timespan representing specific day and time
        /// returns previous datetime which is that time and day
        /// </summary>
        /// <param name="dt">base datetime to use when calculating</param>
        /// <param name="ts">new time and day to set in the prevous time</param>
        /// <returns>previous time which is the given day and time</returns>
        public static DateTime GetPreviousDateTimeFromTimeSpan(DateTime dt, TimeSpan ts)
        {

            DateTime startDate = new DateTime(dt.Year, dt.Month, dt.Day, ts.Hours, ts.Minutes, ts.Seconds);
            int startDay = ts.Days % 7;

            while (DayOfWeekToInt(startDate.DayOfWeek) != startDay)
                startDate = startDate.AddDays(-1);

            return startDate;
        }

        public static DateTime GetEndDateTimeFromTimeSpan(DateTime dt, TimeSpan ts)
        {

            DateTime startDate = new DateTime(dt.Year, dt.Month, dt.Day, ts.Hours, ts.Minutes, ts.Seconds);
            int startDay = ts.Days % 7;

            while (DayOfWeekToInt(startDate.DayOfWeek) != startDay)
                startDate = startDate.AddDays(1);

            return startDate;
        }

        /// <summary>
        /// Converts a given day of a week to an integer number such that monday is 0 and sunday is 6
        /// </summary>
        /// <param name="d">day of the week</param>
        /// <returns>integer represetnation of the day of the week in terms of the day of the week</returns>
        public static int DayOfWeekToInt(DayOfWeek d)
        {
            if (d == DayOfWeek.Monday)
                return 0;
            else if (d == DayOfWeek.Tuesday)
                return 1;
            else if (d == DayOfWeek.Wednesday)
                return 2;
            else if (d == DayOfWeek.Thursday)
                return 3;
            else if (d == DayOfWeek.Friday)
                return 4;
            else if (d == DayOfWeek.Saturday)
                return 5;
            else if (d == DayOfWeek.Sunday)
                return 6;
            return 0;
        }
    }
}
