/*
 * Gives service code the caller's identity from the WCF security context and the ASP.NET
 * Membership user. CurrentUserId faults the call instead of returning an empty id. AdminUserId
 * picks one of two fixed Guids according to the configured system location.
 */
using System;
using System.Security.Principal;
using System.Web.Security;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Common.Logging;
using System.ServiceModel;
using Fenrario.Trinity.Common.Utilities;

namespace Fenrario.Trinity.Server.Common.Security
{
  public class Authentication
  {
    public static IIdentity CurrentIdentity
    {
      get
      {
        return ServiceSecurityContext.Current.PrimaryIdentity;
      }
    }

    public static MembershipUser CurrentUser
    {
      get
      {
        return Membership.GetUser();
      }
    }

    /// <summary>
    /// Throws FaultException&lt;AuthenticationFaultContract&gt; both when no membership user is
    /// found and when its key is Guid.Empty. A caller therefore never receives an empty id.
    /// </summary>
    public static Guid CurrentUserId
    {
      get
      {
        var userId = Guid.Empty;

        var currentUser = CurrentUser;
        if (currentUser != null)
        {
          userId = (Guid)currentUser.ProviderUserKey;
        }

        if (userId.Equals(Guid.Empty))
        {
          throw new FaultException<AuthenticationFaultContract>(new AuthenticationFaultContract(), "Membership information not available");
        }

        return userId;
      }
    }

    public static MembershipUser GetUser(Guid userId)
    {
      return Membership.GetUser(userId);
    }

    public static MembershipUser GetUser(string userName)
    {
      return Membership.GetUser(userName);
    }

    /// <summary>
    /// Starts from a default Guid and switches to a second one only when the configured location
    /// name, lower-cased, equals the fixed host string. Any exception while reading the
    /// configuration is written to the console, and the default is kept.
    /// </summary>
    public static Guid AdminUserId
    {
      get
      {
        var returnValue = new Guid("A29239CB-75E9-4EE5-AA9F-A240CC006505");
        try
        {
          if (ConfigurationManager.CurrentConfiguration.SystemEnvironment.SystemLocation.Name.ToLower() == "primary-site.example")
            returnValue = new Guid("08706D5C-623E-4B1C-8FF8-71D289726B51");
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex);
        }
        return returnValue;
      }
    }
  }
}
