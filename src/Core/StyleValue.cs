namespace NativeExcel.Core
{
	/// <summary>
	/// A named cell style: a built-in one (BuiltinIndex) or a user's (BuiltinIndex -1), and the
	/// slot of its style record.
	/// </summary>
	public class StyleValue
	{
		public string Name;
		public bool Custom;
		public bool Hidden;
		public int ILevel;
		public int BuiltinIndex;
		public int XFIndex;

		public StyleValue(byte builtinId, int xf)
		{
			Name = "";
			BuiltinIndex = builtinId;
			XFIndex = xf;
			ILevel = -1;
		}

		public StyleValue(string name, int xf)
		{
			Name = name;
			BuiltinIndex = -1;
			XFIndex = xf;
			ILevel = -1;
		}
	}
}
