using System.Data;

namespace Fenrario.Trinity.Common.Utilities
{
    /// <summary>
    /// Helpers for reading DataSets returned by stored procedures.
    /// </summary>
    public static class DataUtil
    {
        /// <summary>
        /// The first table, or null for a null DataSet or one with no tables.
        /// </summary>
        public static DataTable GetFirstDataTableFromDataSet(DataSet dataSet)
        {
            return dataSet != null && dataSet.Tables.Count > 0 ? dataSet.Tables[0] : null;
        }

        /// <summary>
        /// The first row of the first table, or null when there is no table or it has no rows.
        /// </summary>
        public static DataRow GetFirstDataRowFromDataSet(DataSet dataSet)
        {
            DataTable dataTable = GetFirstDataTableFromDataSet(dataSet);
            return dataTable != null && dataTable.Rows.Count > 0 ? dataTable.Rows[0] : null;
        }
    }
}
