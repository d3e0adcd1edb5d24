// Stand-in for the Enterprise Library Data Access Block's Database (Microsoft.Practices.EnterpriseLibrary.Data),
// which is not served: the three members the project calls, running a stored procedure through the
// Oracle client stand-in on the connection it is given.
using System.Data;
using System.Data.Common;
using Oracle.ManagedDataAccess.Client;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    public class Database
    {
        private readonly OracleConnection connection;

        public Database(OracleConnection loConnection)
        {
            connection = loConnection;
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName) =>
            new OracleCommand(storedProcedureName, connection) { CommandType = CommandType.StoredProcedure };

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value) =>
            ((OracleCommand)command).Parameters.Add(new OracleParameter { ParameterName = name, Value = value });

        public int ExecuteNonQuery(DbCommand command)
        {
            if (connection.State != ConnectionState.Open) connection.Open();
            try
            {
                return command.ExecuteNonQuery();
            }
            finally
            {
                connection.Close();
            }
        }
    }
}
