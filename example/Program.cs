/*
 * Acts as a console host for the library: it checks the arguments, installs the configuration
 * provider and prints the active configuration with its settings. It then sets up a web request
 * for the given user and prints the user's id, a role check, a plant unit, a plant map, two
 * password checks and a service state. Exit code 2 means a wrong argument count; 0 means a
 * finished run.
 */
using System;
using System.IO;
using System.Security.Principal;
using System.ServiceModel;
using System.Web;
using System.Web.Security;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Server.Common.Configuration;
using Fenrario.Trinity.Server.Common.PlantModel;
using Fenrario.Trinity.Server.Common.Security;
using Fenrario.Trinity.Server.Common.Services;

namespace Example
{
  /// <summary>
  /// Does a host's part for the library and runs its main jobs: Example.exe userName password
  /// </summary>
  public static class Program
  {
    public static int Main(string[] args)
    {
      if (args.Length != 2)
      {
        Console.WriteLine("Usage: Example userName password");
        return 2;
      }

      string userName = args[0], password = args[1];

      // Read the app's config before a request exists, then hand over the configuration provider.
      var membership = Membership.Provider;
      // Setting this property is the first touch of ConfigurationManager's statics, so its
      // connection strings are read here, before HttpContext.Current is set below.
      ConfigurationManager.ConfigurationProvider = new ConfigurationProviderExtended();
      TrinityServiceBase.Init();

      var configuration = ConfigurationManager.CurrentConfiguration;
      Console.WriteLine("Active configuration: {0} {1} ({2}, {3})", configuration.Name, configuration.Version,
        configuration.SystemEnvironment.Name, configuration.SystemEnvironment.SystemLocation.Name);
      foreach (var setting in configuration.Settings.Values)
      {
        Console.WriteLine("  {0} = {1}", setting.Key, setting.Value);
      }

      // A request for the local root URL whose response output is discarded; its principal carries
      // the command-line user name and no roles.
      HttpContext.Current = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null))
      {
        User = new GenericPrincipal(new GenericIdentity(userName), new string[0])
      };
      Guid userId = Authentication.CurrentUserId;
      Console.WriteLine("Current user id: {0}", userId);
      Console.WriteLine("May edit plants: {0}", Permissions.UserIsInRole("EditPlants"));

      var unit = PlantUnitLogic.GetPlantUnitByPlantAndName(1, "WTG01");
      Console.WriteLine("Plant unit WTG01 of plant 1: {0}", unit == null ? "not found" : unit.PlantUnitID + " at " + unit.NetworkAddress);
      var map = PlantLogic.GetPlantMapInfo(userId, 1);
      Console.WriteLine("Map of plant 1: {0}", map == null ? "none" : string.Format("top {0}, left {1}, bottom {2}, right {3}, image {4} ({5} bytes)",
        map.Top, map.Left, map.Bottom, map.Right, map.FileDescriptor.FileName, map.FileDescriptor.Size));

      Validate(userName, password);
      // The altered password can never equal the given one, so this line shows how a mismatch is
      // reported.
      Validate(userName, password + "-wrong");

      var state = SystemStateLogic.GetAppStateInfo("TrinityServiceCenter.TemplateService");
      Console.WriteLine("TemplateService state: {0}, updated {1}", state.AppState, state.StateUpdated);
      return 0;
    }

    /// <summary>
    /// Prints whether the pair passes CustomValidator; a FaultException is printed with its
    /// message, and any other exception ends the program.
    /// </summary>
    private static void Validate(string userName, string password)
    {
      try
      {
        new CustomValidator().Validate(userName, password);
        Console.WriteLine("Password '{0}': valid", password);
      }
      catch (FaultException ex)
      {
        Console.WriteLine("Password '{0}': {1}", password, ex.Message);
      }
    }
  }
}
