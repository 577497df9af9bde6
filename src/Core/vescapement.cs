namespace NativeExcel.Core
{
	/// <summary>
	/// Vertical alignments, numbered as the writer's table.
	/// </summary>
	public enum vescapement
	{
		vescTop,
		vescCenter,
		vescBottom,
		vescJustify,
		vescDistributed
	}
}
