using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;

namespace TelteZa
{
    /// <summary>
    /// Connection helper over one Oracle login. Each call opens its own connection and closes it before it returns.
    /// </summary>
    public class ConnectDatabase
    {
        private readonly string lcConnectionString;
        private readonly OracleConnection loConnection;

        public ConnectDatabase(UserObject loUser)
        {
            lcConnectionString = "User Id=" + loUser.UserName + ";Password=" + loUser.Password + ";Data Source=" + loUser.ConnectTo;
            loConnection = new OracleConnection(lcConnectionString);
        }

        public bool ConnectToDatabase()
        {
            try
            {
                loConnection.Open();
                loConnection.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public DataTable GetData(string lcSql)
        {
            DataTable loTable = new DataTable();
            using (OracleConnection loReaderConnection = new OracleConnection(lcConnectionString))
            {
                loReaderConnection.Open();
                using (DbDataReader loReader = new OracleCommand(lcSql, loReaderConnection).ExecuteReader())
                {
                    loTable.Load(loReader);
                }
            }
            foreach (DataColumn loColumn in loTable.Columns) loColumn.ColumnName = loColumn.ColumnName.ToUpperInvariant();
            return loTable;
        }

        /// <summary>
        /// The rows are read on a connection that is closed again; the reader hands back those rows, so a reader
        /// that its caller never closes holds no connection.
        /// </summary>
        public DbDataReader GetDataReader(string lcSql)
        {
            return GetData(lcSql).CreateDataReader();
        }

        public void ExecuteQuery(string lcSql)
        {
            using (OracleConnection loQueryConnection = new OracleConnection(lcConnectionString))
            {
                loQueryConnection.Open();
                new OracleCommand(lcSql, loQueryConnection).ExecuteNonQuery();
            }
        }

        public Database GetDatabase(UserObject loUser)
        {
            return new Database(new ConnectDatabase(loUser).loConnection);
        }
    }
}
