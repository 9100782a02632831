using System.Data;
using MySqlConnector;

namespace MotorLoader2_online
{
    /// <summary>
    /// The connection to the support database; the connection string is the DbConnection setting.
    /// </summary>
    class DB
    {
        private readonly MySqlConnection connection = new MySqlConnection(Properties.Settings.Default.DbConnection);

        public MySqlConnection getConnection()
        {
            if (connection.State == ConnectionState.Closed)
            {
                connection.Open();
            }
            return connection;
        }

        public void closeConnection()
        {
            if (connection.State == ConnectionState.Open)
            {
                connection.Close();
            }
        }
    }
}
