/*
 * Wraps one string and records whether it changed after first holding a non-null value.
 */
namespace MelriRa
{
	public class ddmbValue
	{
		// the ddmb value
		private string sValue = null;
		private bool bChanged = false;

		public string Value
		{
			get { return sValue; }
			set
			{
				// A value set while the old one is null never counts as a change: null to "a"
				// stays unchanged, then "a" to "b" marks it changed. Changed is never cleared
				// afterwards, even if "a" is set back.
				if (sValue != null)
				{
					if (sValue != value)
						bChanged = true;
				}
				sValue = value;
			}
		}

		public bool Changed
		{
			get { return bChanged; }
		}

		public ddmbValue(string value)
		{
			sValue = value;
			// always reset at initialization
			bChanged = false;
		}
	}
}
