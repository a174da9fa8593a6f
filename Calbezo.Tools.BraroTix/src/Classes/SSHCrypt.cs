using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Calbezo.Tools.BraroTix.Classes
{
    /// <summary>
    /// SHA-512 crypt ("$6$"), the form the servers keep the root password in, as specified by
    /// Ulrich Drepper's "Unix crypt using SHA-256 and SHA-512" with the default 5000 rounds.
    /// </summary>
    internal static class SSHCrypt
    {
        private const string Itoa64 = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";
        private const int Rounds = 5000;
        private const int SaltLength = 16;

        /// <summary>
        /// Byte triples of the final digest in the order the spec encodes them; the last byte is
        /// encoded alone.
        /// </summary>
        private static readonly int[] myEncodeOrder =
        {
            0, 21, 42,  22, 43, 1,  44, 2, 23,  3, 24, 45,  25, 46, 4,  47, 5, 26,  6, 27, 48,
            28, 49, 7,  50, 8, 29,  9, 30, 51,  31, 52, 10,  53, 11, 32,  12, 33, 54,  34, 55, 13,
            56, 14, 35,  15, 36, 57,  37, 58, 16,  59, 17, 38,  18, 39, 60,  40, 61, 19,  62, 20, 41
        };

        /// <summary>
        /// A fresh random salt of 16 characters from the crypt alphabet.
        /// </summary>
        internal static string GetSalt()
        {
            byte[] aRandom = RandomNumberGenerator.GetBytes(SaltLength);
            StringBuilder aSalt = new StringBuilder(SaltLength);
            foreach (byte aByte in aRandom)
            {
                aSalt.Append(Itoa64[aByte & 0x3f]);
            }
            return aSalt.ToString();
        }

        /// <summary>
        /// Returns "$6$salt$hash". Only the first 16 characters of the salt are used, as the spec
        /// says. Example: "Hello world!" with salt "saltstring" gives
        /// "$6$saltstring$svn8UoSVapNtMuq1ukKS4tPQd8iKwSMHWjl/O817G3uBnIFNjnQJuesI68u4OTLiBFdcbYEdFCoEOfaS35inz1".
        /// </summary>
        internal static string CreateSha512(string thePassword, string theSalt)
        {
            byte[] aPassword = Encoding.UTF8.GetBytes(thePassword);
            string aSaltString = theSalt.Length > SaltLength ? theSalt.Substring(0, SaltLength) : theSalt;
            byte[] aSalt = Encoding.UTF8.GetBytes(aSaltString);

            // Digest B: password, salt, password.
            MemoryStream aDB = new MemoryStream();
            Append(aDB, aPassword);
            Append(aDB, aSalt);
            Append(aDB, aPassword);
            byte[] aB = SHA512.HashData(aDB.ToArray());

            // Digest A: password, salt, B repeated to the password length, then B or the password
            // for each bit of the length, lowest first.
            MemoryStream aA = new MemoryStream();
            Append(aA, aPassword);
            Append(aA, aSalt);
            Append(aA, Repeat(aB, aPassword.Length));
            for (int aLength = aPassword.Length; aLength > 0; aLength >>= 1)
            {
                Append(aA, (aLength & 1) != 0 ? aB : aPassword);
            }
            byte[] aDigest = SHA512.HashData(aA.ToArray());

            // Sequence P: digest of the password repeated once per byte, cut to the password length.
            MemoryStream aDP = new MemoryStream();
            for (int i = 0; i < aPassword.Length; i++)
            {
                Append(aDP, aPassword);
            }
            byte[] aPSequence = Repeat(SHA512.HashData(aDP.ToArray()), aPassword.Length);

            // Sequence S: digest of the salt repeated 16 + A[0] times, cut to the salt length.
            MemoryStream aDS = new MemoryStream();
            for (int i = 0; i < 16 + aDigest[0]; i++)
            {
                Append(aDS, aSalt);
            }
            byte[] aSSequence = Repeat(SHA512.HashData(aDS.ToArray()), aSalt.Length);

            for (int aRound = 0; aRound < Rounds; aRound++)
            {
                MemoryStream aC = new MemoryStream();
                Append(aC, (aRound & 1) != 0 ? aPSequence : aDigest);
                if (aRound % 3 != 0)
                    Append(aC, aSSequence);
                if (aRound % 7 != 0)
                    Append(aC, aPSequence);
                Append(aC, (aRound & 1) != 0 ? aDigest : aPSequence);
                aDigest = SHA512.HashData(aC.ToArray());
            }

            StringBuilder aResult = new StringBuilder("$6$" + aSaltString + "$");
            for (int i = 0; i < myEncodeOrder.Length; i += 3)
            {
                Encode(aResult, aDigest[myEncodeOrder[i]], aDigest[myEncodeOrder[i + 1]], aDigest[myEncodeOrder[i + 2]], 4);
            }
            Encode(aResult, 0, 0, aDigest[63], 2);
            return aResult.ToString();
        }

        private static void Append(MemoryStream theStream, byte[] theBytes)
        {
            theStream.Write(theBytes, 0, theBytes.Length);
        }

        /// <summary>
        /// theBytes repeated as often as needed and cut to theLength.
        /// </summary>
        private static byte[] Repeat(byte[] theBytes, int theLength)
        {
            byte[] aResult = new byte[theLength];
            for (int i = 0; i < theLength; i++)
            {
                aResult[i] = theBytes[i % theBytes.Length];
            }
            return aResult;
        }

        /// <summary>
        /// Writes theCount characters of the 24-bit group, lowest six bits first.
        /// </summary>
        private static void Encode(StringBuilder theResult, byte theB2, byte theB1, byte theB0, int theCount)
        {
            int aWord = (theB2 << 16) | (theB1 << 8) | theB0;
            for (int i = 0; i < theCount; i++)
            {
                theResult.Append(Itoa64[aWord & 0x3f]);
                aWord >>= 6;
            }
        }
    }
}
