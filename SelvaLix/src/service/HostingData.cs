/*
 * Holds one hosting record's settings and derives a transaction allowance and the current usage
 * window from them. TimeRange is a count followed by a one-letter unit, such as "3M".
 * TimeRange_Number and TimeRange_Type split it, and their results feed NoOfTrans and the date
 * arithmetic in AddTimeRange and SubstractTimeRange. The first read of either range property runs
 * CalcRange, which steps whole periods from ActiveUntil to the period containing today; both
 * bounds are then cached. GetInfoString builds a localized one-line summary of package and count.
 */
using System;
using System.Linq;

using SelvaLix.Impl;

namespace SelvaLix.service
{
    /// <summary>
    /// struture to save hosting data from WAS
    /// </summary>
    public class HostingData
    {
        /// <summary>
        /// ActiveFrom, HostingId, HostingPackage and Customername keep their defaults,
        /// DateTime.MinValue and null. TimeRange starts empty, so TimeRange_Number, TimeRange_Type
        /// and everything built on them throw until a value with digits and a unit letter is
        /// assigned.
        /// </summary>
        public HostingData()
        {
            this.ActiveUntil = DateTime.MinValue;
            this.HostingType = string.Empty;
            this.NoOfTransPerRange = 0;
            this.LockHosting = false;
            this.TimeRange = string.Empty;
        }
        public DateTime ActiveFrom { get; set; }            // from WAS
        public DateTime ActiveUntil { get; set; }           // from WAS
        public string HostingType { get; set; }             // from WAS
        public string HostingId { get; set; }               // from WAS
        public string TimeRange { get; set; }               // from WAS
        public int NoOfTransPerRange { get; set; }          // from WAS
        public bool LockHosting { get; set; }               // from WAS
        public string HostingPackage { get; set; }          // from WAS
        public string Customername { get; set; }            // from WAS

        #region internal calculation

        /// <summary>
        /// Parses everything before the last character as base 10, e.g. "12M" gives 12. An empty or
        /// unit-only TimeRange makes Substring or Convert throw.
        /// </summary>
        public int TimeRange_Number
        {
            get
            {
                return Convert.ToInt32(TimeRange.Substring(
                    0, TimeRange.Length - 1),
                    10);
            }
        }

        /// <summary>
        /// The last character, e.g. "M" for "12M". The switches below act on "M", "Y" and "D" and
        /// treat any other letter as months.
        /// </summary>
        public string TimeRange_Type
        {
            get { return TimeRange.Substring(TimeRange.Length - 1); }
        }
        /// <summary>
        /// Scales the per-range count by the range length and keeps a multiple of 10. Example: 20
        /// per range with "3M" gives 20 * 3 = 60, then 60 / 10 = 6, returned as 60.
        /// </summary>
        public int NoOfTrans
        {
            get
            {
                // recalc Number of Trans to show with a max of multiples of 10
                double conv = (this.NoOfTransPerRange * this.TimeRange_Number) / 10;
                return Convert.ToInt32(Math.Round(conv, 0) * 10d);
            }
        }

        /// <summary>
        /// Cache for the window start. DateTime.MinValue means not yet computed, so once set the
        /// value stays fixed even if ActiveUntil or the current date changes later.
        /// </summary>
        private DateTime _start = DateTime.MinValue;
        public DateTime TransactionUsageRangeStart
        {
            get
            {
                // CalcRange fills both _start and _end, so whichever getter runs first also serves
                // the other.
                if (_start == DateTime.MinValue)
                {
                    CalcRange();
                }
                return _start;
            }
        }

        private DateTime _end = DateTime.MinValue;
        public DateTime TransactionUsageRangeEnd
        {
            get
            {
                if (_end == DateTime.MinValue)
                {
                    CalcRange();
                }
                return _end;
            }
        }

        /// <summary>
        /// Finds the period that contains today by stepping whole periods from ActiveUntil. When
        /// ActiveUntil is today or later, the window walks back until its start falls before today,
        /// leaving _end on or after today. Otherwise it walks forward until _end lies after today.
        /// Example with "1M" and ActiveUntil three and a half months ahead: multiplicators 1 to 3
        /// give starts still in the future; 4 gives a start half a month back and an end half a
        /// month ahead.
        /// </summary>
        protected void CalcRange()
        {
            // hostings are based on the ActiveUntil date
            // so we need to backtrace to calculate the right range
            // for the acutal range 
            // 1. move backwards to get the actual range
            int multiplicator = 1;

            // Only dates are compared, so an ActiveUntil of today takes this branch and yields a
            // window that ends today.
            if (ActiveUntil.Date >= DateTime.Now.Date)
            {
                // backwards
                do
                {
                    _start = SubstractTimeRange(ActiveUntil.Date, multiplicator);
                    _end = SubstractTimeRange(ActiveUntil.Date, multiplicator - 1);
                    multiplicator++;
                } while (_start >= DateTime.Now.Date);
            }
            else
            {
                // forwards
                do
                {
                    _start = AddTimeRange(ActiveUntil.Date, multiplicator - 1);
                    _end = AddTimeRange(ActiveUntil.Date, multiplicator);
                    multiplicator++;

                } while (_end <= DateTime.Now.Date);
            }
        }
        /// <summary>
        /// Each offset is computed from the original date times the multiplicator rather than
        /// chained, so AddMonths clamps a month end once per call and does not drift across
        /// iterations.
        /// </summary>
        protected DateTime AddTimeRange(DateTime val, int multi)
        {
            switch (TimeRange_Type)
            {

                case "M":
                    return val.AddMonths(TimeRange_Number * multi);

                case "Y":
                    return val.AddYears(TimeRange_Number * multi);

                case "D":
                    return val.AddDays(TimeRange_Number * multi);

                default:
                    return val.AddMonths(TimeRange_Number * multi);
            }
        }

        /// <summary>
        /// Mirror of AddTimeRange with the offset negated. A multi of 0 returns val unchanged,
        /// which puts the first backward window's end at ActiveUntil.
        /// </summary>
        protected DateTime SubstractTimeRange(DateTime val, int multi)
        {
            switch (TimeRange_Type)
            {

                case "M":
                    return val.AddMonths(TimeRange_Number * -1 * multi);

                case "Y":
                    return val.AddYears(TimeRange_Number * -1 * multi);

                case "D":
                    return val.AddDays(TimeRange_Number * -1 * multi);

                default:
                    return val.AddMonths(TimeRange_Number * -1 * multi);
            }
        }
        #endregion

        #region // output

        /// <summary>
        /// Concatenates three texts looked up by numeric id for the given language. The package
        /// name goes in single quotes, followed in parentheses by the per-range count or, when that
        /// count is 0, another looked-up text.
        /// </summary>
        public string GetInfoString(string language)
        {
            return LanguageCollection.getTextForID(language, 416)
                   + " '" + this.HostingPackage + "'"
                   + " (" + (NoOfTransPerRange == 0 ? LanguageCollection.getTextForID(language, 2042) : this.NoOfTransPerRange.ToString())
                   + " " + LanguageCollection.getTextForID(language, 679) + ")";
        }
        #endregion

    }
}
