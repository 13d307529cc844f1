/*
 * Holds the criteria of one search as plain strings: project and customer name matches, an
 * activation key, a date range, and one free triple of field, condition and value. Every value
 * starts as an empty string rather than null. No property validates or converts what it is given,
 * so the dates stay unparsed text.
 */
namespace MelriRa
{
	public class SearchInformation
	{
		// serial number in projectname
		private string sProjectname = "";
		public string Projectname
		{
			get { return sProjectname; }
			set { sProjectname = value; }
		}

		// serial number in customername
		private string sCustomername = "";
		public string Customername
		{
			get { return sCustomername; }
			set { sCustomername = value; }
		}

		// activation key
		private string sKey = "";
		public string Key
		{
			get { return sKey; }
			set { sKey = value; }
		}

		// date from
		private string sDateFrom = "";
		public string DateFrom
		{
			get { return sDateFrom; }
			set { sDateFrom = value; }
		}

		// date to
		private string sDateTo = "";
		public string DateTo
		{
			get { return sDateTo; }
			set { sDateTo = value; }
		}

		// search field
		private string sSearchField = "";
		public string SearchField
		{
			get { return sSearchField; }
			set { sSearchField = value; }
		}

		// search condition
		private string sSearchCondition = "";
		public string SearchCondition
		{
			get { return sSearchCondition; }
			set { sSearchCondition = value; }
		}

		// search value
		private string sSearchValue = "";
		public string SearchValue
		{
			get { return sSearchValue; }
			set { sSearchValue = value; }
		}
	}
}
