namespace NativeExcel.Core
{
	/// <summary>
	/// Whether the entry at index is in use and must be saved.
	/// </summary>
	public delegate bool ItemIsReferred(int index);
}
