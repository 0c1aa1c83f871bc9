/*
 * SQL membership provider that ignores the connection string from its provider configuration and
 * uses the application's Default connection instead. It logs every failed password check to the
 * activity log. Known users are logged under their key, and unknown names under an empty Guid.
 */
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Web.Security;
using Fenrario.Trinity.Common.Configuration;
using Fenrario.Trinity.Server.Common.Data;

namespace Fenrario.Trinity.Server.Common.Security
{
  public class AuthenticationProvider : SqlMembershipProvider
  {
    public override void Initialize(string name, NameValueCollection config)
    {
      base.Initialize(name, config);

      string connectionString = ConfigurationManager.ConnectionString(DatabaseConnections.DatabaseConnectionEnum.Default);
      // base.Initialize sets the private _sqlConnectionString field itself, so this overwrite must
      // come after that call or it would be replaced. The field is looked up on the base type by
      // name through reflection.
      Type type = GetType().BaseType;
      type.GetField("_sqlConnectionString", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this, connectionString);
    }

    public override bool ValidateUser(string username, string password)
    {
      bool validated = base.ValidateUser(username, password);
      if (!validated)
      {
        LogValidationFailure(username);
      }

      return validated;
    }

    /// <summary>
    /// Activity code 24 is written with the user's key when the name exists, and code 25 with
    /// Guid.Empty when it does not. The attempted name is recorded in both cases.
    /// </summary>
    private void LogValidationFailure(string username)
    {
      var userInfo = GetUser(username, false);
      if (userInfo != null)
      {
        ActivityLogData.LogActivity((Guid)userInfo.ProviderUserKey, DateTime.Now, 24, username, TimeSpan.Zero);
      }
      else
      {
        ActivityLogData.LogActivity(Guid.Empty, DateTime.Now, 25, username, TimeSpan.Zero);
      }
    }
  }
}
