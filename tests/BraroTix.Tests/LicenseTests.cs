using System;
using System.Numerics;
using System.Security.Cryptography;
using System.Text;
using Calbezo.Tools.BraroTix.Classes;
using Xunit;

namespace BraroTix.Tests
{
    /// <summary>
    /// Licence keys as LicenseWindow and SystemNode.ParseConfig open them (Base64, then
    /// RSAEncryption.PublicDecryption with the vendor's public key), and the terms of a License.
    /// Activation asks the vendor's licence service. No key here is signed by the vendor: License
    /// objects are built directly.
    /// </summary>
    public class LicenseTests
    {
        const string LicenseText = "<Lic N=\"Cluster1\" D=\"\" GL=\"4\" SL=\"8\" IBM=\"\" I=\"239.192.0.1\" F=\"A00\" />";

        /// <summary>
        /// The pasted key opened as LicenseWindow opens it, before ParseLicense reads the text.
        /// </summary>
        static string Open(string theKey)
        {
            return Encoding.UTF8.GetString(RSAEncryption.PublicDecryption(Convert.FromBase64String(theKey)));
        }

        [Fact]
        public void KeyTheVendorDidNotSignOpensToNoLicenceText()
        {
            byte[] random = new byte[256];
            RandomNumberGenerator.Fill(random);
            Assert.DoesNotContain("<Lic", Open(Convert.ToBase64String(random)));

            // The licence text signed with a key of our own: raw RSA with its private exponent, as
            // PublicDecryption undoes it with the public one.
            using (RSA rsa = RSA.Create(2048))
            {
                RSAParameters key = rsa.ExportParameters(true);
                BigInteger signature = BigInteger.ModPow(new BigInteger(Encoding.UTF8.GetBytes(LicenseText), true, true),
                                                         new BigInteger(key.D, true, true), new BigInteger(key.Modulus, true, true));
                string opened = Open(Convert.ToBase64String(signature.ToByteArray(true, true)));
                Assert.NotEqual(LicenseText, opened);
                Assert.DoesNotContain("<Lic", opened);
            }

            Assert.Throws<FormatException>(() => Open("not a licence key"));
        }

        [Fact]
        public void ActivationWithoutTheVendorServerGivesNoKey()
        {
            // LicenseWindow shows "Failed to contact license server" for the null.
            Assert.Null(LicenseManagement.ActivateLicense("ticket"));
            LicenseManagement.Stop();
        }

        [Fact]
        public void ClusterTypeDecidesWhichPartsTheLicenceHolds()
        {
            var storage = new License { ClusterType = ClusterType.Storage };
            var gateway = new License { ClusterType = ClusterType.Gateway };
            var converged = new License { ClusterType = ClusterType.Converged };
            var cos = new License { ClusterType = ClusterType.COS };
            Assert.Equal(new[] { true, false, true, false }, new[] { storage.ContainsStorage, gateway.ContainsStorage, converged.ContainsStorage, cos.ContainsStorage });
            Assert.Equal(new[] { false, true, true, true }, new[] { storage.ContainsGateway, gateway.ContainsGateway, converged.ContainsGateway, cos.ContainsGateway });
        }

        [Fact]
        public void FeatureBitsGiveTheLicensedProtocolsAndModes()
        {
            var license = new License { Features = Features.NFS | Features.SMB | Features.Metro | Features.Backup };
            Assert.Equal(0xA00UL, (ulong)(Features.NFS | Features.SMB));
            Assert.True(license.IsNFS && license.IsSMB && license.IsMetro && license.IsNDMP);
            Assert.False(license.IsISCSI || license.IsAmazonS3 || license.IsDebug || license.IsAsyncRepl || license.IsNonProduction);
        }

        [Fact]
        public void TermInDaysCountsFromTheInstallDateOrFromNow()
        {
            var installed = new License { Days = 90, ExpireDate = DateTime.MinValue, InstallDate = new DateTime(2026, 1, 1) };
            Assert.Equal(new DateTime(2026, 4, 1), installed.ExpiresOn);
            // Before the cluster publishes its install date the term starts now.
            var notInstalled = new License { Days = 30, ExpireDate = DateTime.MinValue };
            Assert.InRange(notInstalled.ExpiresOn, DateTime.Now.AddDays(30).AddMinutes(-1), DateTime.Now.AddDays(30).AddMinutes(1));
        }
    }
}
