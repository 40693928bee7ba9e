namespace CraftStudioMasterCommon
{
	using System;
	using System.IO;

	static class Debug
	{
		static readonly object writeLock = new object();

		/// <summary>
		/// Appends the exception, headed by where it was caught, to Exceptions.log beside the
		/// program. Never throws: it is called from catch blocks.
		/// </summary>
		public static void WriteExceptionToFile(string _strContext, Exception _exception)
		{
			try
			{
				lock (writeLock)
				{
					File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Exceptions.log"),
						DateTime.Now + " " + _strContext + ": " + _exception + Environment.NewLine);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
