using System.Web.Security;

namespace Fenrario.Trinity.Server.Common.Security
{
  /// <summary>
  /// Membership provider that validates a user against the password stored for that user name.
  /// </summary>
  public class CustomMembershipProvider : SqlMembershipProvider
  {
    /// <summary>
    /// False for an unknown user; a clear stored password is compared as it is. Any other stored
    /// format cannot be compared here and throws MembershipPasswordException.
    /// </summary>
    public override bool ValidateUser(string username, string password)
    {
      string storedPassword;
      int storedPasswordFormat;
      if (!UserData.GetUserPassword(username, out storedPassword, out storedPasswordFormat))
      {
        return false;
      }

      if (storedPasswordFormat != (int)MembershipPasswordFormat.Clear)
      {
        throw new MembershipPasswordException("Stored password format not supported");
      }

      return storedPassword == password;
    }
  }
}
