namespace NativeExcel.Core
{
	/// <summary>
	/// Protection of a workbook or sheet, with the password hash a file gave.
	/// </summary>
	public class Protection
	{
		private bool _protected;
		private ushort _password;

		/// <summary>
		/// Keeps the password hash read from a file.
		/// </summary>
		public void ProtectEncode(ushort hash) {
			_password = hash;
		}

		public void SetProtected(bool Value) {
			_protected = Value;
		}

		public bool IsProtected {
			get { return _protected; }
		}

		public bool IsPassword {
			get { return _password != 0; }
		}

		public ushort EncodedPassword {
			get { return _password; }
		}
	}
}
