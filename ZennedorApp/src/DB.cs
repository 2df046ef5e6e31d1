/*
 * Holds one SqlConnection per DB instance, built from the Connect_str setting; callers open it,
 * use GetConnection for their commands, then close it.
 */
using System.Data.SqlClient;

namespace ZennedorApp
{
    class DB
    {
        SqlConnection sqlConn = new SqlConnection(ZennedorApp.Properties.Settings.Default.Connect_str);

        public void OpenConnection()
        {
            // The state check makes repeated opens harmless no-ops.
            if(sqlConn.State == System.Data.ConnectionState.Closed)
            {
                sqlConn.Open();
            }
        }

        public void CloseConnection()
        {
            if(sqlConn.State == System.Data.ConnectionState.Open)
            {
                sqlConn.Close();
            }
        }

        public SqlConnection GetConnection()
        {
            return sqlConn;
        }
    }
}
