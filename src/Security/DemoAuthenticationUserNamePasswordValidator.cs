/*
 * Accepts every credential pair except the user name "volapyk", which fails with a
 * SecurityTokenException; the password is never checked.
 */
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;

namespace Fenrario.Trinity.Server.Common.Security
{
  public class DemoAuthenticationUserNamePasswordValidator : UserNamePasswordValidator
  {
    public override void Validate(string userName, string password)
    {
      if (userName == "volapyk")
      {
        throw new SecurityTokenException("Validation Failed!");
      }
    }
  }
}
