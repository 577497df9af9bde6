namespace NativeExcel.Core
{
	/// <summary>
	/// Horizontal alignments, numbered as the writer's table.
	/// </summary>
	public enum escapement
	{
		escGeneral,
		escLeft,
		escCenter,
		escRight,
		escFill,
		escJustify,
		escCenterAcrossSelection,
		escDistributed
	}
}
