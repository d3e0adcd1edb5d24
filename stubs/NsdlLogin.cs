// Stand-in for the NSDL depository library's login class (ldNSDLDLL.Class.Utility.APC_Login): opens the
// NSDL login through the Oracle client stand-in and answers "99~..." or "01~..." in its ref string.
using System;
using Oracle.ManagedDataAccess.Client;

namespace ldNSDLDLL.Class.Utility
{
    public class APC_Login
    {
        public void Login(string lcUserName, string lcPassword, string lcDataString, string lcClientType, int lnMode, ref string lcResult)
        {
            try
            {
                using (var loConn = new OracleConnection("User Id=" + lcUserName + ";Password=" + lcPassword + ";Data Source=" + lcDataString))
                {
                    loConn.Open();
                }
                lcResult = "99~" + lcClientType + " logged in to NSDL";
            }
            catch (Exception ex)
            {
                lcResult = "01~" + ex.Message;
            }
        }
    }
}
