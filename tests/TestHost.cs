using System;
using System.IO;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Server.Common.Configuration;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Fenrario.Trinity.Server.Common.Tests
{
  /// <summary>
  /// Does the host's part, as a service would: the configuration provider and the request's user.
  /// </summary>
  public static class TestHost
  {
    public static readonly Guid Alice = new Guid("11111111-1111-1111-1111-111111111111");
    public static readonly Guid Bob = new Guid("22222222-2222-2222-2222-222222222222");
    public static readonly ConfigurationProviderExtended Provider = new ConfigurationProviderExtended();

    static TestHost()
    {
      // Mono reads the membership section only while no request exists.
      var provider = Membership.Provider;
      ConfigurationManager.ConfigurationProvider = Provider;
    }

    public static void SignIn(string userName)
    {
      HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null))
      {
        User = new GenericPrincipal(new GenericIdentity(userName), new string[0])
      };
    }
  }
}
