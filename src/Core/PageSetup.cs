namespace NativeExcel.Core
{
	/// <summary>
	/// A sheet's print settings. Margins are in inches; the print area and titles are kept as
	/// references ("$A$1:$C$10"), "" when unset.
	/// </summary>
	public class PageSetup
	{
		public double LeftMargin = 0.75;
		public double RightMargin = 0.75;
		public double TopMargin = 1.0;
		public double BottomMargin = 1.0;
		public double HeaderMargin = 0.5;
		public double FooterMargin = 0.5;
		public int Zoom = 100;
		public XlPaperSize PaperSize = XlPaperSize.xlPaperLetter;
		public XlPageOrientation Orientation = XlPageOrientation.xlPortrait;
		public XlOrder Order = XlOrder.xlDownThenOver;
		public bool FitToPages;
		public int FitToPagesTall;
		public int FitToPagesWide;
		public bool BlackAndWhite;
		public bool Draft;
		public bool PrintGridLines;
		public bool PrintHeadings;
		public bool CenterHorizontally;
		public bool CenterVertically;
		public string LeftHeader = "";
		public string CenterHeader = "";
		public string RightHeader = "";
		public string LeftFooter = "";
		public string CenterFooter = "";
		public string RightFooter = "";
		public string PrintArea = "";
		public string PrintTitleRows = "";
		public string PrintTitleColumns = "";

		/// <summary>
		/// 1-based corners.
		/// </summary>
		public void SetPrintArea(int r1, int c1, int r2, int c2) {
			PrintArea = "$" + XLSXWriter.ColIndexToColName(c1) + "$" + r1;
			if (r1 != r2 || c1 != c2) PrintArea += ":$" + XLSXWriter.ColIndexToColName(c2) + "$" + r2;
		}

		/// <summary>
		/// Splits "Sheet1!$1:$2,Sheet1!$A:$B" into the rows and the columns part.
		/// </summary>
		public void SetPrintTitles(string Titles) {
			PrintTitleRows = "";
			PrintTitleColumns = "";
			foreach (string part in Titles.Split(',')) {
				string r = part.Substring(part.LastIndexOf('!') + 1).TrimStart('$');
				if (r.Length > 0 && char.IsDigit(r[0])) PrintTitleRows = part;
				else PrintTitleColumns = part;
			}
		}
	}
}
