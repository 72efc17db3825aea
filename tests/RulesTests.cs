using BralaDor;
using ObvaZa;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>The rules the account jobs rest on: what a password is sent as, and what the client accepts.</summary>
    public class RulesTests
    {
        [Fact]
        public void PasswordIsSentAsLowerCaseMd5Hex()
        {
            Assert.Equal("eabd8ce9404507aa8c22714d3f5eada9", "aaa111".MD5Encrypt32());
        }

        [Theory]
        [InlineData("13900000001", true)]
        [InlineData("1390000000", false)]
        public void PhoneNumberCheck(string phone, bool ok)
        {
            Assert.Equal(ok, phone.IsPhoneNumber());
        }

        [Theory]
        [InlineData("teacher123", true)]
        [InlineData("1teacher", false)]
        public void PasswordCheck(string password, bool ok)
        {
            Assert.Equal(ok, password.IsPassWord());
        }
    }
}
