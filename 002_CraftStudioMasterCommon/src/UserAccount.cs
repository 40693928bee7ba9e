/*
 * Account data for one user, including that user's roster, plus a helper that fetches a user's
 * avatar image asynchronously.
 */
namespace CraftStudioMasterCommon
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;

	public class UserAccount
	{
		public UserAccount(long _iUserId, string _strUsername, UserAccountType _accountType)
		{
			UserId = _iUserId;
			Username = _strUsername;
			AccountType = _accountType;
		}

		public long UserId;

		public string Username;

		public string EmailAddress;

		public UserAccountType AccountType;

		public readonly Roster Roster = new Roster();

		/// <summary>
		/// Returns at once. The callback runs later with the image bytes, or with null if the
		/// request or the read throws, in which case the exception is logged first.
		/// </summary>
		public static void GetPicture(string _strUsername, Action<byte[]> _callback)
		{
			// s=36 asks for a 36-pixel image, and d=404 makes a missing avatar answer with 404.
			// EndGetResponse raises that as an exception, so the callback gets null.
			string strRequestUrl = "http://api.gravatar.com/avatar/"
				+ _strUsername + "?s=36&d=404";

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(strRequestUrl);

			request.BeginGetResponse(delegate(IAsyncResult _result)
			{
				try
				{
					using (Stream stream = request.EndGetResponse(_result).GetResponseStream())
					{
						using (MemoryStream memory = new MemoryStream())
						{
							stream.CopyTo(memory);

							byte[] bytes = memory.ToArray();

							_callback(bytes);
						}
					}
				}
				catch (Exception ex)
				{
					Debug.WriteExceptionToFile("GravatarResponseCallback", ex);

					_callback(null);
				}
			}, null);
		}
	}
}
