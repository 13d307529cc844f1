/*
 * Describes one column of a ddmb grid: a name, an HTML width string, a CSS style, extra tag text
 * and a display type that should be one of the four Type_ constants. The constructor takes width
 * before type and style before tag info. Nothing checks Type against the constants.
 */
using System;

namespace MelriRa
{
	public class ddmbColumn
	{
		// the ddmb column types
		public const int Type_Label = 0;
		public const int Type_TextBox = 1;
		public const int Type_Image = 2;
		public const int Type_CheckBox = 3;

		// declarations
		private string sName;
		private string sHtmlWidth;
		private string sStyle;
		private string sTagInfo;
		private int iType;

		public string Name
		{
			get { return sName; }
			set { sName = value; }
		}

		public string HtmlWidth
		{
			get { return sHtmlWidth; }
			set { sHtmlWidth = value; }
		}

		public string Style
		{
			get { return sStyle; }
			set { sStyle = value; }
		}

		public string TagInfo
		{
			get { return sTagInfo; }
			set { sTagInfo = value; }
		}

		public int Type
		{
			get { return iType; }
			set { iType = value; }
		}

		public ddmbColumn(string name, string width, int type, string style, string taginfo)
		{
			sName = name;
			sHtmlWidth = width;
			iType = type;
			sStyle = style;
			sTagInfo = taginfo;
		}
	}
}
