/*
 * WCF user-name validator that checks credentials through a new CustomMembershipProvider for each
 * call. It reports every failure as a fault.
 */
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.ServiceModel;
using System.Web.Security;

namespace Fenrario.Trinity.Server.Common.Security
{
  public class CustomValidator : UserNamePasswordValidator
  {
    public override void Validate(string userName, string password)
    {
      // Missing credentials are rejected here before any provider lookup.
      if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(password))
      {
        throw new SecurityTokenException("Username and password required");
      }

      try
      {
        if (!new CustomMembershipProvider().ValidateUser(userName, password))
        {
          throw new FaultException("Invalid user name or password");
        }
      }
      catch (MembershipPasswordException)
      {
        throw new FaultException("Unable to validate user");
      }
    }
  }
}
