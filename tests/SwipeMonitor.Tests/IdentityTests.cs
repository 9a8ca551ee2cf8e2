using System.Security.Principal;
using winbioclasses;
using Xunit;

public class IdentityTests
{
    // S-1-5-32-544 (BUILTIN\Administrators) and S-1-5-21-1-2-3-1001, which no name maps to
    static readonly byte[] Administrators = { 1, 2, 0, 0, 0, 0, 0, 5, 32, 0, 0, 0, 0x20, 0x02, 0, 0 };
    static readonly byte[] LocalUser = { 1, 5, 0, 0, 0, 0, 0, 5, 21, 0, 0, 0, 1, 0, 0, 0, 2, 0, 0, 0, 3, 0, 0, 0, 0xE9, 0x03, 0, 0 };

    [Fact]
    public void SidHelpersMapWellKnownAccountsAndRefuseOthers()
    {
        Assert.Equal("S-1-5-32-544", Identity.GetSidString(Administrators));
        Assert.Equal(@"BUILTIN\Administrators", Identity.GetAccountNameFromSid(Administrators));
        Assert.Equal("S-1-5-18", Identity.GetSidFromAccountName(@"NT AUTHORITY\SYSTEM").Value);

        Assert.Equal("S-1-5-21-1-2-3-1001", Identity.GetSidString(LocalUser));
        Assert.Throws<IdentityNotMappedException>(() => Identity.GetAccountNameFromSid(LocalUser));
        Assert.Throws<IdentityNotMappedException>(() => Identity.GetSidFromAccountName(@"NOWHERE\nobody"));
    }

    [Fact]
    public void GetCurrentUserIdentityGivesTheLoggedOnUsersSid()
    {
        using (StubMachine machine = new StubMachine())
        {
            machine.Write("user", "S-1-5-21-1-2-3-1001\n");
            Assert.Equal("S-1-5-21-1-2-3-1001", Identity.GetCurrentUserIdentity().SID);
        }
    }
}
