/*
 * Checks Authentication's login file and its key computation. Each test instance uses its own
 * temporary path, which Dispose deletes. WriteAndRead writes an object to that path and reads it
 * back into a fresh one. The tests cover a non-ASCII username and password, a free week-end
 * account stored as Basic, and a changed hash byte that makes the account type read as None while
 * the username survives. They also check that ComputeAuthenticationKey returns 32 upper-case hex
 * digits that change with the salt and the account type.
 */
using System;
using System.IO;
using CraftStudioMasterCommon;
using Xunit;

namespace CraftStudio.Tests.Master
{
	public class AuthenticationTests : IDisposable
	{
		readonly string path = Path.Combine(Path.GetTempPath(), "auth-" + Guid.NewGuid() + ".dat");

		public void Dispose()
		{
			// File.Delete does nothing when the file does not exist.
			File.Delete(path);
		}

		Authentication WriteAndRead(Authentication _auth)
		{
			_auth.WriteToFile(path);
			Authentication read = new Authentication();
			read.ReadFromFile(path);
			return read;
		}

		[Fact]
		public void LoginWrittenAndReadBackKeepsItsFields()
		{
			Authentication read = WriteAndRead(new Authentication { Username = "Élodie", Password = "p@ss wörd", RememberMe = false, AccountType = UserAccountType.Basic });

			Assert.Equal("Élodie", read.Username);
			Assert.Equal("p@ss wörd", read.Password);
			Assert.False(read.RememberMe);
			Assert.Equal(UserAccountType.Basic, read.AccountType);
			Assert.False(read.IsPremium);
		}

		[Fact]
		public void FreeWeekEndIsSavedAsBasic()
		{
			Authentication read = WriteAndRead(new Authentication { Username = "a", Password = "b", RememberMe = true, AccountType = UserAccountType.PremiumFreeWeekEnd });

			Assert.Equal(UserAccountType.Basic, read.AccountType);
			Assert.True(read.RememberMe);
		}

		[Fact]
		public void AlteredHashReadsAsNone()
		{
			new Authentication { Username = "a", Password = "b", AccountType = UserAccountType.Basic }.WriteToFile(path);

			// The hash sits just before the trailing RememberMe byte.
			byte[] bytes = File.ReadAllBytes(path);
			// XOR with 0xFF changes the byte whatever its value, so the stored hash can no longer
			// match.
			bytes[bytes.Length - 2] ^= 0xFF;
			File.WriteAllBytes(path, bytes);

			Authentication read = new Authentication();
			read.ReadFromFile(path);
			Assert.Equal("a", read.Username);
			Assert.Equal(UserAccountType.None, read.AccountType);
		}

		[Fact]
		public void AuthenticationKeyDependsOnSalt()
		{
			string key = Authentication.ComputeAuthenticationKey("user", UserAccountType.Basic, "salt1");

			// 32 hex digits encode 16 bytes, and only upper-case letters are allowed.
			Assert.Matches("^[0-9A-F]{32}$", key);
			Assert.Equal(key, Authentication.ComputeAuthenticationKey("user", UserAccountType.Basic, "salt1"));
			Assert.NotEqual(key, Authentication.ComputeAuthenticationKey("user", UserAccountType.Basic, "salt2"));
			Assert.NotEqual(key, Authentication.ComputeAuthenticationKey("user", UserAccountType.Premium, "salt1"));
		}
	}
}
