// Stand-in for the back office's licence check (LDMobilePolicy). The real licence library is not here,
// and no key is made for it: this stand-in refuses every licence line, so GetInitSettings never
// answers past the licence check.
using System.Data;

namespace LdCDSLDAL
{
    public class LDMobilePolicy
    {
        public string Apex_Decrypt(string lcLicenseLine, DataTable loFirmTable, string lcTodaysDate)
        {
            return "ErLicense Not Valid";
        }
    }
}
