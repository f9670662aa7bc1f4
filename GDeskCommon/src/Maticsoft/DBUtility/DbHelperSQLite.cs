using System.Data;
using System.Data.SQLite;

namespace Maticsoft.DBUtility
{
    /// <summary>
    /// Runs SQL on the log store brivirio.db in the current directory.
    /// </summary>
    public static class DbHelperSQLite
    {
        /// <summary>
        /// The path is relative, so the database file follows the process's working directory
        /// rather than the executable's folder.
        /// </summary>
        public static string connectionString = "Data Source=brivirio.db";

        public static DataSet Query(string SQLString)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            {
                DataSet ds = new DataSet();
                // Fill opens the closed connection and closes it again itself, so no explicit Open
                // is needed here. The result table is named "ds".
                new SQLiteDataAdapter(SQLString, connection).Fill(ds, "ds");
                return ds;
            }
        }

        public static int ExecuteSql(string SQLString, params SQLiteParameter[] cmdParms)
        {
            using (SQLiteConnection connection = new SQLiteConnection(connectionString))
            using (SQLiteCommand cmd = new SQLiteCommand(SQLString, connection))
            {
                cmd.Parameters.AddRange(cmdParms);
                connection.Open();
                // Returns the number of rows the statement changed.
                return cmd.ExecuteNonQuery();
            }
        }
    }
}
