using Calbezo.Tools.BraroTix.Classes;
using Xunit;

namespace BraroTix.Tests
{
    /// <summary>
    /// The root password ClusterNode.SetRootPassword sends is a SHA-512 crypt string, as the
    /// servers' login reads it.
    /// </summary>
    public class SSHCryptTests
    {
        [Fact]
        public void RootPasswordIsSha512CryptWithAFreshSalt()
        {
            // The known answer of the SHA-crypt specification for the default 5000 rounds.
            Assert.Equal("$6$saltstring$svn8UoSVapNtMuq1ukKS4tPQd8iKwSMHWjl/O817G3uBnIFNjnQJuesI68u4OTLiBFdcbYEdFCoEOfaS35inz1",
                         SSHCrypt.CreateSha512("Hello world!", "saltstring"));

            string salt = SSHCrypt.GetSalt();
            Assert.Matches("^[./0-9A-Za-z]{16}$", salt);
            Assert.NotEqual(salt, SSHCrypt.GetSalt());
            Assert.StartsWith("$6$" + salt + "$", SSHCrypt.CreateSha512("secret", salt));
        }
    }
}
