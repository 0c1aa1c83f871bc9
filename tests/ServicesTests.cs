/*
 * Checks app-state storage, the operating checks built on it, the timer-driven StatusMonitor and
 * TrinityServiceBase.Init.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Fenrario.Trinity.Server.Common.Services;
using Xunit;

namespace Fenrario.Trinity.Server.Common.Tests
{
  public class ServicesTests
  {
    [Fact]
    public void StoresAndReadsAppStates()
    {
      SystemStateLogic.UpdateAppState("Tests.App", 2, "busy");
      var state = SystemStateLogic.GetAppStateInfo("Tests.App");
      Assert.Equal(2, state.AppState);
      Assert.Equal("busy", state.Comment);
      // An app that was never stored gives null.
      Assert.Null(SystemStateLogic.GetAppStateInfo("Tests.Unknown"));
      Assert.Equal("Tests.App", SystemStateData.GetAppStateHistory("Tests.App").Tables[0].Rows[0]["AppName"]);
      Assert.Contains("Tests.App", SystemStateData.GetAppStateOverview().Tables[0].Rows.Cast<System.Data.DataRow>().Select(r => r["AppName"]));
      Assert.True(SystemStateData.GetAppStateHistoryOverview().Tables[0].Rows.Count > 0);
      // State 0 for the monitoring service counts as operating.
      SystemStateLogic.UpdateAppState("TrinityServiceCenter.MonitoringService", 0);
      Assert.True(SystemStateLogic.IsMonitoringServiceOperating());
    }

    [Fact]
    public void DataCollectorOperatesOnlyInStateZero()
    {
      // The data collector counts as operating only in state 0; state 1 does not.
      Assert.False(SystemStateLogic.IsDataCollectorOperating());
      SystemStateLogic.UpdateAppState("DataCollectorService", 1);
      Assert.False(SystemStateLogic.IsDataCollectorOperating());
      SystemStateLogic.UpdateAppState("DataCollectorService", 0);
      Assert.True(SystemStateLogic.IsDataCollectorOperating());
    }

    [Fact]
    public void StatusMonitorRunsTheHandlerAtOnceAndEveryIntervalUntilStopped()
    {
      int calls = 0;
      // Later calls come from another thread, hence Interlocked.
      var monitor = new SystemStateLogic.StatusMonitor("test", 1, () => Interlocked.Increment(ref calls));
      monitor.Start();
      // Start runs the handler once before returning; the next call comes after the interval,
      // which is waited for up to five seconds.
      Assert.Equal(1, calls);
      Assert.True(SpinWait.SpinUntil(() => calls >= 2, 5000));
      monitor.Stop();
      // After Stop the count must not change over a 1.2-second wait.
      int stopped = calls;
      Thread.Sleep(1200);
      Assert.Equal(stopped, calls);
      // A null handler is refused at construction.
      Assert.Throws<ArgumentNullException>(() => new SystemStateLogic.StatusMonitor("test", 1, null));
    }

    [Fact]
    public void InitReportsTheServiceStateAndLogs()
    {
      var output = new StringWriter();
      var console = Console.Out;
      // Console output is captured to find Init's message and restored in finally; Init also
      // records state 0 for the template service.
      Console.SetOut(output);
      try
      {
        TrinityServiceBase.Init();
      }
      finally
      {
        Console.SetOut(console);
      }

      Assert.Contains("Service initialized", output.ToString());
      Assert.Equal(0, SystemStateLogic.GetAppStateInfo("TrinityServiceCenter.TemplateService").AppState);
    }
  }
}
