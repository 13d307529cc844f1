using System;
using System.Globalization;

namespace MKDataManipulation
{
    /// <summary>
    /// One mapping of a stored database value to its display text (and image text). A depending
    /// item takes its display text from its DependingField, by the value of the depending column.
    /// </summary>
    public class ManipulationItem
    {
        public string DatabaseValue { get; set; } = string.Empty;
        public string AlternateDatabaseValue { get; set; } = string.Empty;
        public string DisplayValue { get; set; } = string.Empty;
        public string DefaultValue { get; set; } = string.Empty;
        public string ImageText { get; set; } = string.Empty;
        public ManipulationField DependingField { get; set; }

        public bool IsDepending
        {
            get { return DependingField != null; }
        }

        /// <summary>
        /// "{VALUE}" in the display text stands for the stored value. A depending item answers the
        /// display text its depending field has for dependingValue, else its DefaultValue.
        /// </summary>
        public string GetDisplayValue(string dbval, string dependingValue)
        {
            if (IsDepending)
            {
                ManipulationItem item = DependingField[dependingValue ?? string.Empty];
                return item != null ? item.GetDisplayValue(dbval, string.Empty) : DefaultValue;
            }
            return DisplayValue.Replace("{VALUE}", dbval);
        }

        /// <summary>
        /// The database value when displayval is this item's display text (or, for a depending
        /// item, its DefaultValue), else an empty string.
        /// </summary>
        public string GetDBValue(string displayval)
        {
            if (DisplayValue == displayval || (IsDepending && DefaultValue == displayval))
            {
                return DatabaseValue;
            }
            return string.Empty;
        }

        /// <summary>
        /// Converts a date typed in the user's format into outputFormat; empty when the text is
        /// empty or no date.
        /// </summary>
        public static string DecodeDate(string date, string inputFormat, string outputFormat)
        {
            DateTime dt;
            if (string.IsNullOrWhiteSpace(date))
            {
                return string.Empty;
            }
            if (DateTime.TryParseExact(date.Trim(), inputFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out dt)
                || DateTime.TryParse(date.Trim(), CultureInfo.InvariantCulture, DateTimeStyles.None, out dt))
            {
                return dt.ToString(outputFormat, CultureInfo.InvariantCulture);
            }
            return string.Empty;
        }
    }
}
