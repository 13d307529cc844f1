/*
 * Holds one row of ddmb values; the string[] constructor wraps each string in a new ddmbValue, so
 * every cell starts unchanged.
 */
namespace MelriRa
{
	public class ddmbRow
	{
		// the row values
		private ddmbValue[] ddmbValues;

		public ddmbValue[] Values
		{
			get { return ddmbValues; }
			set { ddmbValues = value; }
		}

		/// <summary>
		/// The given array itself is kept, so later edits through either reference are shared.
		/// </summary>
		public ddmbRow(ddmbValue[] values)
		{
			ddmbValues = values;
		}

		public ddmbRow(string[] values)
		{
			ddmbValue[] newValues = new ddmbValue[values.Length];
			for (int i = 0; i < newValues.Length; i++)
			{
				newValues[i] = new ddmbValue(values[i]);
			}
			ddmbValues = newValues;
		}
	}
}
