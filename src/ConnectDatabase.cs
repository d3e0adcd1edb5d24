using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Oracle.ManagedDataAccess.Client;

namespace TelteZa
{
    /// <summary>
    /// Connection helper over one Oracle login.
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
                if (loConnection.State != ConnectionState.Open) loConnection.Open();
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
            using (DbDataReader loReader = GetDataReader(lcSql))
            {
                loTable.Load(loReader);
            }
            foreach (DataColumn loColumn in loTable.Columns) loColumn.ColumnName = loColumn.ColumnName.ToUpperInvariant();
            return loTable;
        }

        /// <summary>
        /// The reader has a connection of its own, closed with the reader, so that several readers may be open at once.
        /// </summary>
        public DbDataReader GetDataReader(string lcSql)
        {
            OracleConnection loReaderConnection = new OracleConnection(lcConnectionString);
            loReaderConnection.Open();
            return new OracleCommand(lcSql, loReaderConnection).ExecuteReader(CommandBehavior.CloseConnection);
        }

        public void ExecuteQuery(string lcSql)
        {
            ConnectToDatabase();
            new OracleCommand(lcSql, loConnection).ExecuteNonQuery();
        }

        public Database GetDatabase(UserObject loUser)
        {
            return new Database(new ConnectDatabase(loUser).loConnection);
        }
    }
}
