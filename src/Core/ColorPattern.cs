namespace NativeExcel.Core
{
	/// <summary>
	/// Fill patterns, numbered as the writer's table.
	/// </summary>
	public enum ColorPattern
	{
		/// <summary>
		/// Members count from 0 in this order. Moving one changes the number saved for every member
		/// after it.
		/// </summary>
		PatternNone,
		PatternSolid,
		PatternMediumGray,
		PatternDarkGray,
		PatternLightGray,
		PatternDarkHorizontal,
		PatternDarkVertical,
		PatternDarkDown,
		PatternDarkUp,
		PatternDarkGrid,
		PatternDarkTrellis,
		PatternLightHorizontal,
		PatternLightVertical,
		PatternLightDown,
		PatternLightUp,
		PatternLightGrid,
		PatternLightTrellis,
		PatternGray125,
		PatternGray0625
	}
}
