using System;

namespace NativeExcel.Core
{
	/// <summary>
	/// A defined name and the formula text it refers to.
	/// </summary>
	public class DefinedName
	{
		/// <summary>
		/// The file format's built-in names, written with the "_xlnm." prefix.
		/// </summary>
		private static readonly string[] _builtin = {
			"Consolidate_Area", "Auto_Open", "Auto_Close", "Extract", "Database", "Criteria",
			"Print_Area", "Print_Titles", "Recorder", "Data_Form", "Auto_Activate",
			"Auto_Deactivate", "Sheet_Title", "_FilterDatabase" };

		public string Name;
		public bool Visible;
		private string _refersto;

		public DefinedName(string AName, string ARefersTo, bool AVisible)
		{
			Name = AName;
			_refersto = ARefersTo;
			Visible = AVisible;
		}

		public bool isBuiltinName {
			get { return Array.IndexOf(_builtin, Name) >= 0; }
		}

		/// <summary>
		/// The text as added, "=" first.
		/// </summary>
		public string GetFullRefersTo() {
			return _refersto;
		}
	}
}
