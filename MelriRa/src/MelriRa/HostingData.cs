/*
 * Derives, from a hosting record's expiry date, its period string and its per-period transaction
 * allowance, the usage window that contains today. TimeRange is read as a number followed by one
 * unit letter. TimeRange_Number and TimeRange_Type split it, and AddTimeRange and
 * SubstractTimeRange move dates by whole periods. The two window properties compute both bounds
 * together on first read and cache them, so later changes to ActiveUntil or TimeRange do not move
 * a window once it has been computed.
 */
using System;

using System.Data.SqlClient;
using System.Security.Cryptography;

namespace MelriRa
{
    public class HostingData
    {
        /// <summary>
        /// DateTime.MinValue marks a bound as not yet computed, so the window properties call
        /// CalcRange only while it is still present.
        /// </summary>
        private DateTime _start = DateTime.MinValue;
        private DateTime _end = DateTime.MinValue;

        /// <summary>
        /// HostingId, HostingPackage and ActiveFrom are left unset, so the two strings start as
        /// null.
        /// </summary>
        public HostingData()
        {
            this.ActiveUntil = DateTime.MinValue;
            this.HostingType = String.Empty;
            this.NoOfTransPerRange = 0;
            this.LockHosting = false;
            this.TimeRange = String.Empty;
        }

        public DateTime ActiveFrom { get; set; }
        public DateTime ActiveUntil { get; set; }
        public String HostingType { get; set; }
        public string HostingId { get; set; }

        public String TimeRange { get; set; }
        public int NoOfTransPerRange { get; set; }
        public Boolean LockHosting { get; set; }
        public string HostingPackage { get; set; }

        public int TimeRange_Number
        {
            // Everything before the last character is parsed as base 10, so "12M" gives 12, and an
            // empty TimeRange makes Substring throw.
            get { return Convert.ToInt32(this.TimeRange.Substring(0, this.TimeRange.Length - 1), 10); }
        }

        public String TimeRange_Type
        {
            get { return this.TimeRange.Substring(this.TimeRange.Length - 1); }
        }

        public int NoOfTrans
        {
            get
            {
                // The division is done in int before the double conversion, so 25 per range with
                // "3M" gives 75 / 10 = 7 and a result of 70.
                double tmp = (NoOfTransPerRange * TimeRange_Number) / 10;
                return Convert.ToInt32(Math.Round(tmp, 0) * 10);
            }
        }


        public DateTime TransactionUsageRangeStart
        {
            get
            {
                if (_start == DateTime.MinValue)
                {
                    CalcRange();
                }
                return _start;
            }
        }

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

        protected void CalcRange()
        {
            int i = 1;
            // While still active, the loop steps back from ActiveUntil one period at a time until
            // start falls before today; with ActiveUntil ten days ahead and "7D", the second pass
            // gives start four days ago and end three days ahead.
            if (ActiveUntil.Date >= DateTime.Now.Date)//Hosting Key ist noch aktiv
            {
                do
                {
                    _start = SubstractTimeRange(ActiveUntil.Date, i);
                    _end = SubstractTimeRange(ActiveUntil.Date, i-1);
                    i++;
                } while (this._start >= DateTime.Now.Date);
            }
            else//Bsp.Wochentakt/Beendet: Wochenrhythmus vorwärts bis neuer Zeitraum ermittelt ist
            {
                // After expiry, periods are counted forward from ActiveUntil until the end passes
                // today.
                do
                {
                    _start = AddTimeRange(ActiveUntil.Date, i-1);
                    _end = AddTimeRange(ActiveUntil.Date, i);
                    i++;
                } while (this._end <= DateTime.Now.Date);
            }
        }

        protected DateTime AddTimeRange(DateTime val, int multi)
        {
            switch (this.TimeRange_Type)
            {
                case "M":
                    return val.AddMonths(this.TimeRange_Number * multi);
                case "Y":
                    return val.AddYears(this.TimeRange_Number * multi);
                case "D":
                    return val.AddDays(this.TimeRange_Number * multi);
                // Any unit letter other than M, Y or D is stepped as months.
                default:
                    return val.AddMonths(this.TimeRange_Number * multi);
            }
        }
        protected DateTime SubstractTimeRange(DateTime val, int multi)
        {
            switch (this.TimeRange_Type)
            {
                case "M":
                    return val.AddMonths((this.TimeRange_Number * -1) * multi);
                case "Y":
                    return val.AddYears((this.TimeRange_Number * -1) * multi);
                case "D":
                    return val.AddDays((this.TimeRange_Number * -1) * multi);
                default:
                    return val.AddMonths((this.TimeRange_Number * -1) * multi);
            }
        }

        /// <summary>
        /// A NoOfTransPerRange of zero shows the text for ID 2042 in place of the count.
        /// </summary>
        public String GetInfoString(String language)
        {
            //416: Hosting
            //2042: Unbegrenzt
            //679: Transaktionen

            return MKLanguageCollection.LanguageCollection.getTextForID(language, 416) + " '" + HostingPackage + "' (" + (this.NoOfTransPerRange == 0 ? MKLanguageCollection.LanguageCollection.getTextForID(language, 2042) : NoOfTransPerRange.ToString()) + " " +  MKLanguageCollection.LanguageCollection.getTextForID(language, 679) + ")";
        }
    }
}
