/*
 * Checks user lookup, the admin id, permission checks, user data and two password validators. The
 * user comes from the request principal that TestHost.SignIn sets. The admin id follows whatever
 * provider ConfigurationManager holds.
 */
using System;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Server.Common.Configuration;
using Fenrario.Trinity.Server.Common.Security;
using Xunit;

namespace Fenrario.Trinity.Server.Common.Tests
{
  public class SecurityTests
  {
    /// <summary>
    /// Answers every default-configuration request with environment 2's, so the active
    /// configuration becomes that environment's.
    /// </summary>
    private class TestEnvironmentProvider : ConfigurationProvider
    {
      public override ConfigurationInfo GetDefaultConfiguration(int? systemEnvironmentId = null)
      {
        return base.GetDefaultConfiguration(2);
      }
    }

    [Fact]
    public void GivesTheCurrentUserAndUsersByIdAndName()
    {
      TestHost.SignIn("alice");
      Assert.Equal("alice", Authentication.CurrentUser.UserName);
      Assert.Equal(TestHost.Alice, Authentication.CurrentUserId);
      Assert.Equal("alice", Authentication.GetUser(TestHost.Alice).UserName);
      Assert.Equal(TestHost.Bob, Authentication.GetUser("bob").ProviderUserKey);

      // A signed-in name with no matching user makes CurrentUserId throw.
      TestHost.SignIn("nobody");
      Assert.Throws<FaultException<AuthenticationFaultContract>>(() => Authentication.CurrentUserId);
    }

    [Fact]
    public void AdminUserIdDependsOnTheActiveConfigurationsLocation()
    {
      Assert.Equal(new Guid("08706D5C-623E-4B1C-8FF8-71D289726B51"), Authentication.AdminUserId);
      // The provider is static and shared by every test, so finally puts TestHost.Provider back
      // even if the assertion fails.
      ConfigurationManager.ConfigurationProvider = new TestEnvironmentProvider();
      try
      {
        Assert.Equal(new Guid("A29239CB-75E9-4EE5-AA9F-A240CC006505"), Authentication.AdminUserId);
      }
      finally
      {
        ConfigurationManager.ConfigurationProvider = TestHost.Provider;
      }
    }

    [Fact]
    public void UserIsInRoleOnlyWhenThePermissionCheckReturnsOne()
    {
      TestHost.SignIn("alice");
      Assert.True(Permissions.UserIsInRole("ViewPlants"));
      Assert.False(Permissions.UserIsInRole("EditPlants"));
      // The overload taking a name checks that user instead of the signed-in one.
      Assert.False(Permissions.UserIsInRole("bob", "ViewPlants"));
    }

    [Fact]
    public void ReadsProfilesRecordsLoginsAndReadsStoredPasswords()
    {
      UserData.LoginAction(TestHost.Alice);
      var profile = UserData.GetUserProfile(TestHost.Alice).Tables[0].Rows[0];
      Assert.Equal("Alice Operator", profile["FullName"]);
      // LoginAction stamps today as the last login date.
      Assert.Equal(DateTime.Now.Date, ((DateTime)profile["LastLoginDate"]).Date);

      string password;
      int format;
      Assert.True(UserData.GetUserPassword("alice", out password, out format));
      Assert.Equal("secret", password);
      Assert.Equal(0, format);
      // An unknown user gives false.
      Assert.False(UserData.GetUserPassword("nobody", out password, out format));
    }

    [Fact]
    public void CustomValidatorChecksTheStoredPassword()
    {
      var validator = new CustomValidator();
      // Missing credentials throw SecurityTokenException. A wrong password and an unknown user
      // share one message, so the reply doesn't tell which was wrong. Bob's stored password gives
      // a different message, and the right password passes.
      Assert.Throws<SecurityTokenException>(() => validator.Validate("", "secret"));
      Assert.Throws<SecurityTokenException>(() => validator.Validate("alice", null));
      Assert.Equal("Invalid user name or password", Assert.Throws<FaultException>(() => validator.Validate("alice", "wrong")).Message);
      Assert.Equal("Invalid user name or password", Assert.Throws<FaultException>(() => validator.Validate("nobody", "secret")).Message);
      Assert.Equal("Unable to validate user", Assert.Throws<FaultException>(() => validator.Validate("bob", "hashed")).Message);
      validator.Validate("alice", "secret");
    }

    [Fact]
    public void DemoValidatorRejectsOnlyVolapyk()
    {
      var validator = new DemoAuthenticationUserNamePasswordValidator();
      // Only the name volapyk is rejected, whatever the password.
      Assert.Throws<SecurityTokenException>(() => validator.Validate("volapyk", "any"));
      validator.Validate("alice", "any");
    }
  }
}
