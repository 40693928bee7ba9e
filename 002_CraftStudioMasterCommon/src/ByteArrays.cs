namespace CraftStudioMasterCommon
{
	static class ByteArrays
	{
		/// <summary>
		/// True when both arrays hold the same bytes in the same order.
		/// </summary>
		public static bool Equals(byte[] _a, byte[] _b)
		{
			if (_a.Length != _b.Length)
				return false;

			for (int i = 0; i < _a.Length; i++)
			{
				if (_a[i] != _b[i])
					return false;
			}

			return true;
		}
	}
}
