/*
 * Answers role checks through the CheckPermission procedure in UserData.
 */
using System.Web.Security;

namespace Fenrario.Trinity.Server.Common.Security
{
  public class Permissions
  {
    /// <summary>
    /// Checks the role for the current membership user's name.
    /// </summary>
    public static bool UserIsInRole(string roleName)
    {
      return UserIsInRole(Authentication.CurrentUser.UserName, roleName); 
    }

    public static bool UserIsInRole(string userName, string roleName)
    {
      var result = UserData.UserIsInRole(userName, roleName);

      int iResult;
      // True only when the returned value parses as the integer 1. Null or any other value gives
      // false.
      if (result != null)
      {
        if (int.TryParse(result.ToString(), out iResult))
        {
          if (iResult.Equals(1))
          {
            return true;
          }
        }
      }

      return false;
    }
  }
}
