/*
 * Holds one application's state row as filled by SystemStateLogic.MapObject. AppState is -1 when
 * the stored value does not parse.
 */
using System;

namespace Fenrario.Trinity.Server.Common.Services
{
  public class AppStateInfo
  {
    public int ID { get; set; }
    public string AppName { get; set; }
    public int AppState { get; set; }
    public DateTime StateCreated { get; set; }
    public DateTime StateUpdated { get; set; }
    public long SecondsSinceLastUpdate { get; set; }
    public string Comment { get; set; }
  }
}
