// Stand-in for the back office's LD connection class (clientlevel.Cliole): the open Oracle connection
// (gcConn), any SQL run on it into a DataTable (Ld_Datatable) and the status of the last call
// (gcErrormessage, "99" or "01~..."), which the Clientlogin stand-in sets too.
using System;
using System.Data;
using Oracle.ManagedDataAccess.Client;

namespace clientlevel
{
    public class Cliole
    {
        public OracleConnection gcConn;
        public string gcErrormessage;

        public DataTable Ld_Datatable(string lcSql)
        {
            try
            {
                var loTable = new DataTable();
                using (var loCmd = new OracleCommand(lcSql, gcConn))
                using (var loReader = loCmd.ExecuteReader())
                {
                    loTable.Load(loReader);
                }
                // In two steps: Mono keeps a name that changes only in case registered as it was (DataTable.Merge then doubles the column).
                foreach (DataColumn loColumn in loTable.Columns) { string lcName = loColumn.ColumnName.ToUpperInvariant(); loColumn.ColumnName = lcName + "~"; loColumn.ColumnName = lcName; }
                gcErrormessage = "99";
                return loTable;
            }
            catch (Exception ex)
            {
                gcErrormessage = "01~" + ex.Message;
                return null;
            }
        }
    }
}
