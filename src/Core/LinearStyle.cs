namespace NativeExcel.Core
{
	/// <summary>
	/// Border line styles, numbered as the writer's table.
	/// </summary>
	public enum LinearStyle
	{
		LineNone,
		LineThin,
		LineMedium,
		LineDashed,
		LineDotted,
		LineThick,
		LineDouble,
		LineHair,
		LineMediumDashed,
		LineDashDot,
		LineMediumDashDot,
		LineDashDotDot,
		LineMediumDashDotDot,
		LineSlantDashDot
	}
}
