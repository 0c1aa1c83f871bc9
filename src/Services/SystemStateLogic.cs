/*
 * Reads and writes application heartbeat state through SystemStateData. It also provides
 * StatusMonitor, a timer loop that runs a callback at a fixed interval. Services use the monitor
 * to rewrite their state regularly, and other code asks IsAppOperating whether a given
 * application's latest stored state is 0. Database and parsing errors in the read methods are
 * swallowed and reported as "not operating" or null. The monitor rethrows start failures.
 */
using System; 
using System.Timers;
using Fenrario.Trinity.Common.Utilities;

namespace Fenrario.Trinity.Server.Common.Services
{
  public class SystemStateLogic
  {
    public static bool IsDataCollectorOperating()
    {
      return IsAppOperating("DataCollectorService");
    }

    public static bool IsMonitoringServiceOperating()
    {
      return IsAppOperating("TrinityServiceCenter.MonitoringService");
    }

    /// <summary>
    /// Any exception, including a failed query, ends in a null result, just like a missing row.
    /// </summary>
    public static AppStateInfo GetAppStateInfo(string appName)
    {
      AppStateInfo result = null;

      try
      {
        var dataSetAppState = SystemStateData.GetAppState(appName);
        if (dataSetAppState != null)
        {
          var dataRowAppState = DataUtil.GetFirstDataRowFromDataSet(dataSetAppState);
          if (dataRowAppState != null)
          {
            result = MapObject(dataRowAppState);
          }
        }
      }
      catch (Exception)
      {
      }

      return result;
    }

    /// <summary>
    /// Returns null when the Id column does not parse. The other fields degrade instead: AppState
    /// becomes -1, unparsed times stay DateTime.MinValue, seconds stay 0, and a DBNull comment
    /// becomes an empty string.
    /// </summary>
    private static AppStateInfo MapObject(System.Data.DataRow dataRow)
    {
      AppStateInfo result = null;

      int id;
      if (dataRow != null)
      {
        if (int.TryParse(dataRow["Id"].ToString(), out id))
        {
          result = new AppStateInfo
          {
            ID = id,
            AppName = dataRow["AppName"].ToString()
          };

          int appState;
          if (int.TryParse(dataRow["AppState"].ToString(), out appState))
          {
            result.AppState = appState;
          }
          else
          {
            result.AppState = -1;
          }

          DateTime time;
          if (DateTime.TryParse(dataRow["RowCreatedTime"].ToString(), out time))
          {
            result.StateCreated = time;
          }

          if (DateTime.TryParse(dataRow["RowUpdatedTime"].ToString(), out time))
          {
            result.StateUpdated = time;
          }

          int seconds;
          // Parsed as int although the property is long, so larger values are left at 0.
          if (int.TryParse(dataRow["SecondsSinceLastUpdate"].ToString(), out seconds))
          {
            result.SecondsSinceLastUpdate = seconds;
          }

          result.Comment = dataRow["Comment"].ToString();
        }
      }

      return result;
    }

    /// <summary>
    /// True only when a row exists and its AppState parses to exactly 0. An exception, a missing
    /// row or any other state gives false.
    /// </summary>
    private static bool IsAppOperating(string appName)
    {
      try
      {
        var dataSetAppState = SystemStateData.GetAppState(appName);
        if (dataSetAppState != null)
        {
          var dataRowAppState = DataUtil.GetFirstDataRowFromDataSet(dataSetAppState);

          int appState;
          if (dataRowAppState != null && (int.TryParse(dataRowAppState["AppState"].ToString(), out appState) && appState.Equals(0)))
          {
            return true;
          }
        }
      }
      catch (Exception)
      {
      }

      return false;
    }

    public static void UpdateAppState(string appName, byte appState, string comment = null)
    {
      SystemStateData.UpdateAppState(appName, appState, comment);
    }

    /// <summary>
    /// Callers must call Start before Stop, since the timer is created only in Start.
    /// </summary>
    public class StatusMonitor
    {
      public delegate void LogicHandler();

      protected Timer BackgroundTimer { get; private set; }
      protected LogicHandler LogicHandlerDelegate { get; set; }

      protected string Name { get; set; }
      protected int LoopIntervalSeconds { get; set; }

      /// <summary>
      /// Only a null handler is rejected. The name and interval are stored without checks.
      /// </summary>
      public StatusMonitor(string name, int loopIntervalSeconds, LogicHandler logicHandler)
      {
        if (logicHandler != null)
        {
          Name = name;
          LogicHandlerDelegate = logicHandler;
          LoopIntervalSeconds = loopIntervalSeconds;
        }
        else
        {
          throw new ArgumentNullException("logicHandler", string.Format("StatusMonitor ({0}): logicHandler delegate must implement the logic to be performed on each monitor round trip.", name));
        }
      }

      private void BackgroundTimerElapsed(object sender, ElapsedEventArgs e)
      {
        CallLogicHandler();
      }

      /// <summary>
      /// Runs on the caller's thread when called from Start, and on timer threads afterwards.
      /// </summary>
      private void CallLogicHandler()
      {
        if (LogicHandlerDelegate != null)
        {
          LogicHandlerDelegate();
        }
      }

      public void Start()
      {
        try
        {
          // The timer and its Elapsed handler are created only once, so calling Start again does
          // not attach the handler twice.
          if (BackgroundTimer == null)
          {
            // Seconds are converted to milliseconds; for example, 60 becomes 60000. A value of
            // zero or less makes the Interval setter throw, and that exception is logged and
            // rethrown below.
            BackgroundTimer = new Timer { Interval = 1000 * LoopIntervalSeconds };
            BackgroundTimer.Elapsed += BackgroundTimerElapsed;
          }

          BackgroundTimer.Start();
          // Runs the logic once right away instead of waiting for the first interval.
          CallLogicHandler();
        }
        catch (Exception e)
        {
          Console.WriteLine("StatusMonitor start failed!\r\n{0}", e);
          throw;
        }
      }

      public void Stop()
      {
        BackgroundTimer.Stop();
      }
    }

  }
}
