using System;
using EVDEVAN.Core.Security;
using EVDEVAN.Core.Security.Crypto;
using Xunit;

namespace EVDEVAN.Tests
{
    public class SecurityTests
    {
        [Fact]
        public void SspiExceptionCarriesItsStatus()
        {
            var ex = new SSPIException("DecryptMessage failed", unchecked((int)0x80090318));
            Assert.Equal(unchecked((int)0x80090318), ex.ErrorCode);
            Assert.StartsWith("DecryptMessage failed - status 0x80090318", ex.Message);
            Assert.Equal(0, new SSPIException("no status").ErrorCode);
        }

        [Fact]
        public void CertificateStoreNeedsWindowsCrypt32()
        {
            using (var helper = new CertHelper())
                Assert.Throws<DllNotFoundException>(() => helper.X509CertificateInStoreByHash("00 11 22"));
        }
    }
}
