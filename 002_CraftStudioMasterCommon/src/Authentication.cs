/*
 * Holds a user's login details and account tier, saves them to a binary file and loads them back,
 * and builds a hex authentication key from a server salt. WriteToFile writes the username and
 * password as base64 strings, then a 20-byte SHA-1 digest over the raw strings, the account type
 * byte and Obscured.BuildTime, then the remember-me flag. ReadFromFile reads the same layout. It
 * recovers the account type by hashing each enum value in turn until one matches the stored
 * digest.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace CraftStudioMasterCommon
{
    public class Authentication
    {
        public UserAccountType AccountType;
        public string Username = string.Empty;
        public string Password = string.Empty;
        public bool RememberMe;

        public Authentication()
        {
        }

        public bool IsPremium
        {
            get { return Authentication.IsAccountTypePremium(AccountType); }
        }

        public static bool IsAccountTypePremium(UserAccountType _accountType)
        {
            // Only None and Basic are non-premium; any other value reaches default and counts as
            // premium.
            switch (_accountType)
            {
                case UserAccountType.None:
                case UserAccountType.Basic:
                    return false;
                default:
                    return true;
            }
        }

        public void ReadFromFile(string _strAuthfilepath)
        {
            using (FileStream fs = File.OpenRead(_strAuthfilepath))
            {
                BinaryReader br = new BinaryReader(fs);
                Username = Encoding.UTF8.GetString(Convert.FromBase64String(br.ReadString()));
                Password = Encoding.UTF8.GetString(Convert.FromBase64String(br.ReadString()));

                // A file holding only the two strings leaves AccountType and RememberMe at their
                // current values.
                if (fs.Position < fs.Length)
                {
                    byte[] md5Key = new byte[20];
                    fs.Read(md5Key, 0, 20);
                    byte[] md5Data;

                    // Each enum value is unboxed as byte, so UserAccountType must be byte-backed.
                    // If no candidate matches the stored digest, AccountType stays unchanged.
                    foreach (byte b in Enum.GetValues(typeof(UserAccountType)))
                    {
                        using (MemoryStream ms = new MemoryStream(128))
                        {
                            using (BinaryWriter bw = new BinaryWriter(ms))
                            {
                                bw.Write(Username);
                                bw.Write(Password);
                                // The candidate is written as a byte, the same way WriteToFile
                                // writes it, so both sides hash identical bytes.
                                bw.Write(b);
                                bw.Write(Obscured.BuildTime);

                                // ComputeHash reads from the current position, which sits at the
                                // end after the writes, so the stream must be rewound first.
                                ms.Position = 0;
                                SHA1 sha = SHA1.Create();
                                md5Data = sha.ComputeHash(ms);
                            }
                        }

                        if (ByteArrays.Equals(md5Key, md5Data))
                        {
                            AccountType = (UserAccountType)b;
                            break;
                        }
                    }

                    // The flag follows the digest, so a file that ends right after the digest
                    // falls back to true.
                    if (br.BaseStream.Position < br.BaseStream.Length)
                    {
                        RememberMe = br.ReadBoolean();
                    }
                    else
                    {
                        // Default; should only happen on update. Remember me used to be always on.
                        RememberMe = true;
                    }
                }
            }
        }

        public void WriteToFile(string _strAuthfilepath)
        {
            using (FileStream fs = File.OpenWrite(_strAuthfilepath))
            {
                BinaryWriter bw = new BinaryWriter(fs);
                bw.Write(Convert.ToBase64String(Encoding.UTF8.GetBytes(Username)));
                bw.Write(Convert.ToBase64String(Encoding.UTF8.GetBytes(Password)));

                byte[] md5Data;
                using (MemoryStream ms = new MemoryStream(128))
                {
                    using (BinaryWriter sw = new BinaryWriter(ms))
                    {
                        sw.Write(Username);
                        sw.Write(Password);
                        // Never write periodic trial to file, to protect older versions of the SDK.
                        // This never happens in game, but just to be safe.
                        UserAccountType account = AccountType;
                        if (account == UserAccountType.PremiumFreeWeekEnd)
                            account = UserAccountType.Basic;
                        // A PremiumFreeWeekEnd account is hashed as Basic, so ReadFromFile will
                        // recover Basic for it.
                        sw.Write((byte)account);
                        sw.Write(Obscured.BuildTime);

                        ms.Position = 0;
                        SHA1 sha = SHA1.Create();
                        md5Data = sha.ComputeHash(ms);
                    }
                }

                // The digest has no length prefix, so ReadFromFile depends on SHA-1's fixed
                // 20-byte size.
                bw.Write(md5Data);

                bw.Write(RememberMe);
            }
        }

        /// <summary>
        /// Hashes salt, username and the account type's decimal byte with MD5 and returns 32
        /// uppercase hex digits. For example, salt "s", user "bob" and type byte 2 hash "sbob2".
        /// </summary>
        public static string ComputeAuthenticationKey(string _strUsername, UserAccountType _accountType, string _strServerSalt)
        {
            string strKeyPreHash = _strServerSalt + _strUsername + ((byte)_accountType).ToString();

            MD5 md5 = MD5.Create();
            byte[] md5Data = md5.ComputeHash(Encoding.UTF8.GetBytes(strKeyPreHash));

            StringBuilder sb = new StringBuilder(md5Data.Length);
            foreach (byte b in md5Data)
                sb.Append(b.ToString("X2"));

            return sb.ToString();
        }
    }
}
