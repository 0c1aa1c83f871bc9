/*
 * Service base whose Init starts a heartbeat before creating the logger. The heartbeat writes
 * state 0 under a fixed service name once immediately and then every 60 seconds. State 0 is the
 * value SystemStateLogic.IsAppOperating reports as operating.
 */
using Fenrario.Trinity.Common.Logging;
using Fenrario.Trinity.Server.Common.Services;

namespace Fenrario.Trinity.Server.Common.Services
{
  public abstract class TrinityServiceBase
  {
    protected static ILogClient Logger { get; private set; }
    private static SystemStateLogic.StatusMonitor statusMonitor;

    private const string NAME_OF_THIS_SERVICE = "TrinityServiceCenter.TemplateService";

    private const int STATUS_MONITOR_WAIT_SECONDS_BETWEEN_CYCLES = 60;
    private const string STATUS_MONITOR_NAME = "TNT TemplateService";

    private static void UpdateAppState()
    {
      SystemStateLogic.UpdateAppState(NAME_OF_THIS_SERVICE, 0);
    }

    private static void StartStatusMonitor()
    {
      statusMonitor = new SystemStateLogic.StatusMonitor(STATUS_MONITOR_NAME, STATUS_MONITOR_WAIT_SECONDS_BETWEEN_CYCLES, UpdateAppState);
      statusMonitor.Start();
    }

    public static void Init()
    {
      // The monitor starts before Logger is assigned, so the first heartbeat is written before any
      // logging is available.
      StartStatusMonitor();

      Logger = LogClient.Create();
      Logger.Info("Service initialized");
    }
  }
}
