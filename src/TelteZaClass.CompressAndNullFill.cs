/*
 * Prepares data for transport. CompressString gzips text and returns the compressed bytes as one
 * character per byte. The two null-fill helpers make copies of a table, or of every table in a
 * DataSet, where every column is a string and DBNull values become empty strings. The schema is
 * cloned while the copy is still empty, so the column types can be changed before any row is
 * added.
 */
using System;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using clientlevel;

namespace TelteZa
{
    public partial class TelteZaClass
    {
        /// <summary>
        /// Each compressed byte becomes the char with the same code (0 to 255), so the string has
        /// exactly one character per compressed byte. A reader must turn each character back into a
        /// byte and must not decode the string as UTF-8.
        /// </summary>
        public static String CompressString(String value)
        {
            byte[] bstrData = Encoding.UTF8.GetBytes(value);

            using (MemoryStream mstrCompressed = new MemoryStream())
            {
                GZipStream compress = new GZipStream(mstrCompressed, CompressionMode.Compress);
                compress.Write(bstrData, 0, bstrData.Length);
                // Closing the gzip stream first flushes its final block and trailer; without it,
                // ToArray would return incomplete data.
                compress.Close();

                bstrData = mstrCompressed.ToArray();

                StringBuilder sb = new StringBuilder(bstrData.Length);

                foreach (byte b in bstrData)
                {
                    sb.Append((char)b);
                }

                mstrCompressed.Close();
                compress.Dispose();
                mstrCompressed.Dispose();
                return sb.ToString();
            }
           
        }
        private DataTable GetNullFilledDataTableForXML(DataTable dtSource)
        {
            // Column types can only be changed while the clone has no rows, which is why every
            // column becomes a string before any row is added.
            DataTable dt = dtSource.Clone();
            foreach (DataColumn dc in dt.Columns)
                dc.DataType = typeof(string);

            int count = dt.Columns.Count;

            foreach (DataRow row in dtSource.Rows)
            {
                DataRow dr = dt.NewRow();
                // Assigning ItemArray converts each value to the string column type. DBNull values
                // stay DBNull until the loop below clears them.
                dr.ItemArray = row.ItemArray;
                for (int i = 0; i < count; i++)
                    if (dr[i] == DBNull.Value || string.IsNullOrWhiteSpace(dtSource.Columns[i].ToString()) || string.IsNullOrEmpty(dtSource.Columns[i].ToString()))
                        dr[i] = string.Empty;
                dt.Rows.Add(dr);
            }

            return dt;
        }

        /// <summary>
        /// Applies the same string-typed copy to every table, keeping each table's name and order
        /// in the new DataSet.
        /// </summary>
        private DataSet GetNullFilledDataSetForXML(DataSet dsSource)
        {
            DataSet dsSingle = new DataSet();

            foreach (DataTable dtSource in dsSource.Tables)
            {
                DataTable dt = dtSource.Clone();
                foreach (DataColumn dc in dt.Columns)
                    dc.DataType = typeof(string);

                int count = dt.Columns.Count;

                foreach (DataRow row in dtSource.Rows)
                {
                    DataRow dr = dt.NewRow();
                    dr.ItemArray = row.ItemArray;
                    for (int i = 0; i < count; i++)
                        if (dr[i] == DBNull.Value || string.IsNullOrWhiteSpace(dtSource.Columns[i].ToString()) || string.IsNullOrEmpty(dtSource.Columns[i].ToString()))
                            dr[i] = string.Empty;
                    dt.Rows.Add(dr);

                }
                dsSingle.Tables.Add(dt);
            }

            return dsSingle;
        }
    }
}
