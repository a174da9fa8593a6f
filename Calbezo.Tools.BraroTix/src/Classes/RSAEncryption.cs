/*
 * Applies the RSA operation of an embedded key to a block of bytes. PublicDecryption loads the key
 * from XML, reads its modulus and exponent, and does the modular exponentiation itself with
 * BigInteger. GetBigInteger and Array.Reverse convert between big-endian byte arrays and
 * BigInteger's little-endian form.
 */
using System;
using System.Numerics;
using System.Security.Cryptography;

namespace Calbezo.Tools.BraroTix.Classes
{
	public sealed class RSAEncryption
	{
		private static string myPublicKey = "<RSAKeyValue><Modulus>9p/50xFLsT7rFVrDUCVT5zwlu/jm8ndGVG/3dFPbvh2uSXweYVJmxsTJAZa2kaJsGEjPukzSNi7tbhxx8Tcm17/5qdV1vIgMODLWu5LuRAqMyBSgc/7xKjCZo9rwgx2Q8BoKt5Nclt2uCmMmGEa1TpF+i1GtNz3qpjfknNwU1Q1XNJepl3qjPLo511G99sByFKBjAZmv06a9+1xzuJZzB+soVxFlk9avUo9/eEmgzNEcbf7VogtNUkbaJhsYmqmh/Ni2jlFDkuD4bq2GkbBs2LzMiszMBYJRVC1M2x+viEu4ItylVXh1SDZx/uDFcxoMLhUS7nQ9+3BXITnhLOA7WQ==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public static byte[] PublicDecryption(byte[] theEncryptedData)
		{
            using (var rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(myPublicKey);
                RSAParameters rsap = rsa.ExportParameters(false);

			    // Raw data^exponent mod modulus, with no padding removed.
			    byte[] decryptedData = BigInteger.ModPow(GetBigInteger(theEncryptedData), GetBigInteger(rsap.Exponent),
			                                             GetBigInteger(rsap.Modulus)).ToByteArray();
			    // Reversing makes the little-endian result big-endian; leading zero bytes of the
			    // value are absent, and a 0x00 sign byte comes first when the top byte's high bit
			    // is set.
			    Array.Reverse(decryptedData);
				return decryptedData;
			}
		}

		static BigInteger GetBigInteger(byte[] theData)
		{
			// This forces a little-endian interpretation of theData to account for a byte array vs int32 number.
			byte[] tmp = new byte[theData.Length + 1];
			theData.CopyTo(tmp, 0);
			Array.Reverse(tmp, 0, theData.Length);
			// The last element must be 0x00 to force an unsigned interpretation.
			tmp[theData.Length] = 0;
			return new BigInteger(tmp);
		}

	}
}
