/*
 * Records one user activity by handing its fields to a stored procedure through the shared
 * data-access instance, with no result read back; a SQL error numbered above 50000 reaches the
 * caller as a TrinityDataAccessException, other SQL errors as thrown.
 */
using System;
using System.Data.SqlClient;

namespace Fenrario.Trinity.Server.Common.Data
{
    /// <summary>
    /// Activity log data class
    /// </summary>
    public class ActivityLogData
    {
        #region database access methods

        /// <summary>
        /// Log Activity
        /// </summary>
        /// <param name="userID"></param>
        /// <param name="activityTimeStamp"></param>
        /// <param name="activityId"></param>
        /// <param name="activityDescription"></param>
        /// <param name="activityDuration"></param>
        public static void LogActivity(Guid userID, DateTime activityTimeStamp, int activityId, string activityDescription, TimeSpan activityDuration)
        {
            // The time stamp is sent in UTC and the duration as total milliseconds, a double, so
            // 1.5 seconds is stored as 1500.
            var parameters = new[]
                             {
                                 new SqlParameter("@UserID", userID),
                                 new SqlParameter("@ActivityTimeStamp", activityTimeStamp.ToUniversalTime()),
                                 new SqlParameter("@ActivityId", activityId),
                                 new SqlParameter("@ActivityDescription", activityDescription),
                                 new SqlParameter("@ActivityDuration", activityDuration.TotalMilliseconds)
                             };

            // Runs on the default TrinityDb connection with a 30-second timeout.
            SqlDataAccess.Instance.StoredProcedureNonQuery("Trinity_CreateActivityLog", parameters);
        }

        #endregion
    }
}
