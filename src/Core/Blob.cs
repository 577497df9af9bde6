namespace NativeExcel.Core
{
	/// <summary>
	/// The bytes of a binary record, read and written as little-endian 32-bit values.
	/// </summary>
	public class Blob
	{
		private byte[] _data;

		public Blob(int size)
		{
			_data = new byte[size];
		}

		public uint GetLong(int offset) {
			return (uint)(_data[offset] | _data[offset + 1] << 8 | _data[offset + 2] << 16 | _data[offset + 3] << 24);
		}

		public void SetLong(uint value, int offset) {
			for (int i = 0; i < 4; i++) {
				_data[offset + i] = (byte)value;
				value >>= 8;
			}
		}
	}
}
