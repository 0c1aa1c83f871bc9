/*
 * Empty fault detail type that Authentication.CurrentUserId attaches to its FaultException.
 */
namespace Fenrario.Trinity.Server.Common.Security
{
  public class AuthenticationFaultContract
  {
  }
}
