/*
 * Drives the login and password jobs of TelteZaClass against seeded rows for firm 5 and client
 * C501 in the ldbo, dpcdsl and dpnsdl databases, and checks the exact answer strings they return.
 * InsertRows deletes and reinserts those rows, so every test that needs them calls it first and
 * starts from the same state whatever an earlier test changed. MobileLogin then reads one column
 * of the client's tblmobilelogin row to see what a call wrote. Answers are '~' and '|' separated
 * strings, where a leading 99 marks success and 01 a refusal or error.
 */
using System;
using System.IO;
using Xunit;

namespace TelteZa.Tests
{
    /// <summary>
    /// The login jobs (firm 5, client C501 with terminal code T501) on rows of their own in ldbo, dpcdsl and dpnsdl.
    /// </summary>
    public class LoginTests
    {
        /// <summary>
        /// Connection text for the ldbo database, passed to every job as its data string;
        /// GetInitSettings is expected to read back exactly this value after reading the copied
        /// firm.xml.
        /// </summary>
        private const string LD = "127.0.0.1:3306/ldbo";
        /// <summary>
        /// Pipe-separated login line of firm, client, password, data string and financial year
        /// 2526, ending in '|'; its password field matches the seeded mobile password, so calls
        /// given it succeed.
        /// </summary>
        private const string LoginSql = "5|C501|Pass@501|" + LD + "|2526|";
        /// <summary>
        /// The test host's base directory, where the jobs look for the bin login file, the licence
        /// and their Download, Contract, pdfReports and Form10DB folders.
        /// </summary>
        private static readonly string Site = AppDomain.CurrentDomain.BaseDirectory;

        // The LD client C501 (mobile password Pass@501, 5 attempts left, logged in before), firm 5 of year 2526,
        // and the client's CDSL accounts under DP 12055000 (firm 5) and 12055500 (firm 55) and NSDL account under IN305501.
        internal static void InsertRows()
        {
            // Every block deletes the firm's rows before inserting fresh ones, so this can run
            // before each test and undoes attempts, passwords, mobile rows and branches that an
            // earlier test altered. The tblmobilelogin row starts with 5 attempts left, which the
            // wrong-password checks expect to fall to 4.
            Db.Exec("ldbo", @"delete from ldfibs where firmnumber = '5';
                delete from clemaildetail where firmnumber = '5';
                delete from accountaddressdetail where firmnumber = '5';
                delete from tblmobilelogin where cclientcode = 'C501';
                delete from tblfirmcreation where cuserfirmcode = '5';
                delete from tblsetupparameters where cfirmnumber = '5';
                delete from branch where firmnumber = '5';
                delete from tblclientuccdetail where cfirmnumber = '5';
                insert into ldfibs (firmnumber, oowncode, ctermcode, fibsacct, brcode) values ('5', 'C501', 'T501', 'Ravi Kumar', 'B5');
                insert into clemaildetail (firmnumber, oowncode, email, cclientlevelpassword) values ('5', 'C501', 'c501@localhost', 'Cl@501');
                insert into accountaddressdetail (firmnumber, oowncode, prefix) values ('5', 'C501', 'MR.');
                insert into tblmobilelogin values ('C501', to_date('01-04-2025 10:15:00', 'DD-MM-YYYY HH24:MI:SS'), 'Y', 5, 0, 'Pass@501');
                insert into tblfirmcreation (cuserfirmcode, cfirmcode, cfirmname, caddress1, ctelephonenumber) values ('5', 'TZ5', 'TelteZa Five', 'Five Street', '555');
                insert into tblsetupparameters (cfirmnumber, cfayear, dldstartdate, dldenddate, dfinancialstartdate, dfinancialenddate, dglobalstartdate, dglobalenddate)
                    values ('5', '2526', to_date('01-04-2025', 'DD-MM-YYYY'), to_date('31-03-2026', 'DD-MM-YYYY'), to_date('01-04-2025', 'DD-MM-YYYY'),
                    to_date('31-03-2026', 'DD-MM-YYYY'), to_date('01-04-2020', 'DD-MM-YYYY'), to_date('31-03-2026', 'DD-MM-YYYY'));
                insert into branch values ('5', 'B5', 'Branch Road', 'Pune', '411005', '5550');
                insert into branch values ('5', 'H.O.', 'Head Road', 'Mumbai', '400005', '5551');
                insert into tblclientuccdetail values ('5', 'C501', to_date('15-08-1980', 'DD-MM-YYYY'))");
            // The two CDSL accounts, under firm 5 and firm 55, share their last eight digits
            // 55000501, which is what the CDSLY check in CheckAccessLogsInTheClient matches across
            // both DP IDs.
            Db.Exec("dpcdsl", @"delete from tblcompany where nfirmnumber in (5, 55);
                delete from tblsetup where nfirmnumber in (5, 55);
                delete from tblparameter where nfirmnumber in (5, 55);
                delete from tblclmast where nfirmnumber in (5, 55);
                delete from tblclbackoffdetails where nfirmnumber in (5, 55);
                insert into tblcompany values (5, 12055000, 'TelteZa Five DP');
                insert into tblcompany values (55, 12055500, 'TelteZa Fifty Five DP');
                insert into tblsetup values (5, '2526');
                insert into tblparameter values (5, 'Y');
                insert into tblclmast values (5, '1205500055000501', 'Ravi Kumar', 'A', 'C501');
                insert into tblclmast values (55, '1205550055000501', 'Ravi Kumar', 'A', 'C501');
                insert into tblclbackoffdetails values (5, '1205500055000501', 'Cd@501');
                insert into tblclbackoffdetails values (55, '1205550055000501', 'Cd@501')");
            // NSDL has a single firm-5 account; deleting its tblclbackoffdetails row is how
            // CheckAccessNsdlNeedsTheBackOfficePasswordRow gets its refusal.
            Db.Exec("dpnsdl", @"delete from tblcompany where nfirmnumber = 5;
                delete from tblsetup where nfirmnumber = 5;
                delete from tblclmast where nfirmnumber = 5;
                delete from tblclbackoffdetails where nfirmnumber = 5;
                insert into tblcompany values (5, 'IN305501', 'TelteZa Five NSDL');
                insert into tblsetup values (5, '2526');
                insert into tblclmast values (5, 'IN30550155000501', 'Ravi Kumar', '01', 'C501');
                insert into tblclbackoffdetails values (5, 'IN30550155000501', 'NS@501')");
        }

        /// <summary>
        /// Splices the column name into the query for C501's tblmobilelogin row; once that row is
        /// deleted the first-login refusal test expects null from it.
        /// </summary>
        private static object MobileLogin(string lcColumn)
        {
            return Db.Scalar("ldbo", "select " + lcColumn + " from tblmobilelogin where cclientcode = 'C501'");
        }

        /// <summary>
        /// CheckSingleLogin answers OK only while bin/LdMobileLogin.mdb exists under the base
        /// directory; an empty file is enough for that answer.
        /// </summary>
        [Fact]
        public void CheckSingleLoginLooksForTheLoginFile()
        {
            string lcFile = Path.Combine(Site, "bin", "LdMobileLogin.mdb");
            // The bin folder is created first because File.WriteAllText fails when the folder does
            // not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(lcFile));
            File.WriteAllText(lcFile, "");
            try
            {
                Assert.Equal("OK", new TelteZaClass().CheckSingleLogin());
            }
            finally
            {
                // Deleting in finally keeps a failed assertion from leaving the file behind for
                // the second check and for other tests.
                File.Delete(lcFile);
            }
            // With the file gone, a new instance answers the 01 missing-data-file error.
            Assert.Equal("01~App Data File Missing ...", new TelteZaClass().CheckSingleLogin());
        }

        [Fact]
        public void GetInitSettingsReadsTheFirmsThenStopsAtTheLicence()
        {
            // GetInitSettings is expected to create the folders and read the firm settings before
            // failing on the licence, so the fields asserted below are filled even though the call
            // answers an error.
            InsertRows();
            string lcFolder = Path.Combine(Path.GetTempPath(), "LoginTests5");
            Directory.CreateDirectory(lcFolder);
            // firm.xml from the repository's web folder is copied into a temp folder, which is
            // passed as the settings folder; the true flag overwrites a copy left by an earlier
            // run.
            File.Copy(Path.Combine(Db.Root, "web", "firm.xml"), Path.Combine(lcFolder, "firm.xml"), true);
            string lcLicence = Path.Combine(Site, "LdMobile.Lic");
            // Removing any licence first makes the 'Not Found' answer the expected one on every
            // run.
            File.Delete(lcLicence);

            var loClass = new TelteZaClass();
            Assert.Equal("ErLicense Not Found", loClass.GetInitSettings(lcFolder));
            // Each folder name is passed as the assertion message, so a failure names the folder
            // that was not created.
            foreach (string lcDir in new[] { "Download", "Contract", "pdfReports", "Form10DB" })
            {
                Assert.True(Directory.Exists(Path.Combine(Site, lcDir)), lcDir);
            }
            // lcDate holds today's date as dd/MM/yyyy, so it is compared with DateTime.Today
            // formatted the same way.
            Assert.Equal(DateTime.Today.ToString("dd/MM/yyyy"), loClass.lcDate);
            Assert.Equal(LD, loClass.lcLDDataString);
            Assert.Equal("Y", loClass.gcMultipleDP);            // firm 5 runs several DP IDs
            Assert.Equal("127.0.0.1:3306/dpnsdl", loClass.lcLDNSDLDataString); // "Er" when the NSDL part failed

            // A one-line licence file exists but is not a valid licence, so the answer moves on to
            // 'Not Valid'; a fresh instance makes the second call start from scratch.
            File.WriteAllText(lcLicence, "licence line" + Environment.NewLine);
            try
            {
                Assert.Equal("ErLicense Not Valid", new TelteZaClass().GetInitSettings(lcFolder));
            }
            finally
            {
                File.Delete(lcLicence);
            }
        }

        [Fact]
        public void SingleLoginAccessLogsInTheTerminalWithItsDpAccounts()
        {
            InsertRows();
            // SingleLoginAccess is given the terminal code T501, not the client code; the answer
            // names both T501 and C501, so the terminal is resolved to its client.
            string lcOut = new TelteZaClass().SingleLoginAccess("5", "T501", "Pass@501", LD, "5|T501|Pass@501|" + LD + "|2526|");
            // The expected prefix is 99, then firm name~code~year, terminal~client, the last-login
            // message, the seeded 'MR.' prefix title-cased before the name with terminal and
            // branch B5, and an address taken from the H.O. branch row rather than the client's
            // own B5 branch.
            Assert.StartsWith("99|TelteZa Five~TZ5~2526|T501~C501|99~Last Login as on : 01-04-2025 10:15:00AM|Mr. Ravi Kumar~T501~B5|Head Road  ,Mumbai  ,400005|01/04/2025~", lcOut);
            Assert.Contains("~15/08/1980|*CDSL*|", lcOut);
            // The CDSL section lists both DP accounts joined by '*'; the NSDL check below searches
            // only after the |*NSDL*| marker so a match cannot come from the CDSL part.
            Assert.Contains("~1205500055000501*1205550055000501~", lcOut);
            Assert.Contains("5~IN305501~TelteZa Five NSDL~IN30550155000501~Ravi Kumar", lcOut.Substring(lcOut.IndexOf("|*NSDL*|")));

            // A wrong password costs one attempt: the 5 seeded attempts become 4, both in the
            // message and in the stored nattemptsleft.
            Assert.Equal("01~Invalid Password, Attempts Left 4", new TelteZaClass().SingleLoginAccess("5", "C501", "wrong", LD, "5|C501|wrong|" + LD + "|2526|"));
            Assert.Equal("4", MobileLogin("nattemptsleft").ToString());
        }

        [Fact]
        public void CheckAccessLogsInTheClient()
        {
            InsertRows();
            // With login type LD the client code C501 is checked directly, and the answer places
            // T501 after an empty field where SingleLoginAccess puts T501~C501.
            string lcOut = new TelteZaClass().CheckAccess("LD", "C501", "Pass@501", LD, 5, 0, "5", LoginSql, false);
            Assert.StartsWith("99|TelteZa Five~TZ5~2526||T501|99~Last Login as on : 01-04-2025 10:15:00AM|Mr. Ravi Kumar~T501~B5|", lcOut);

            Assert.Equal("01~Invalid Password, Attempts Left 4", new TelteZaClass().CheckAccess("LD", "C501", "wrong", LD, 5, 0, "5", "5|C501|wrong|" + LD + "|2526|", false));
            Assert.Equal("4", MobileLogin("nattemptsleft").ToString());

            // For NSDL and CDSL the login is the DP account number with its back-office password
            // and no data string; the answer is only 99 and the holder name.
            Assert.Equal("99~Ravi Kumar", new TelteZaClass().CheckAccess("NSDL", "IN30550155000501", "NS@501", "", 5, 0, "5", "", false));
            Assert.Equal("99~Ravi Kumar", new TelteZaClass().CheckAccess("CDSL", "1205500055000501", "Cd@501", "", 5, 0, "5", "", false));
            // CDSLY matches the eight trailing digits shared by both CDSL accounts and answers
            // each DP ID joined by '*' to its firm number, one '~'-ended entry per account.
            Assert.Equal("99~12055000*5|Ravi Kumar~12055500*55|Ravi Kumar~", new TelteZaClass().CheckAccess("CDSLY", "55000501", "Cd@501", "", 5, 0, "5", "", false));

            // A first login, with no tblmobilelogin row yet, uses the client-level password and makes the row.
            Db.Exec("ldbo", "delete from tblmobilelogin where cclientcode = 'C501'");
            // With the row deleted, the client-level password from clemaildetail is accepted and
            // the answer reports a first login instead of a last-login time.
            Assert.StartsWith("99|TelteZa Five~TZ5~2526||T501|99~This is Your First Login|", new TelteZaClass().CheckAccess("LD", "C501", "Cl@501", LD, 5, 0, "5", "5|C501|Cl@501|" + LD + "|2526|", false));
            // That first login also stores the client-level password as the mobile password.
            Assert.Equal("Cl@501", MobileLogin("cmobilepassword"));
            // A second login now finds the row and reports a last-login time.
            Assert.StartsWith("99|TelteZa Five~TZ5~2526||T501|99~Last Login as on : ", new TelteZaClass().CheckAccess("LD", "C501", "Cl@501", LD, 5, 0, "5", "5|C501|Cl@501|" + LD + "|2526|", false));
        }

        [Fact]
        public void CheckAccessRefusesAWrongPasswordAtTheFirstLogin()
        {
            InsertRows();
            Db.Exec("ldbo", "delete from tblmobilelogin where cclientcode = 'C501'");
            // A wrong password at first login gives a plain refusal with no attempts count, and no
            // tblmobilelogin row is created.
            Assert.Equal("01~Invalid Password", new TelteZaClass().CheckAccess("LD", "C501", "wrong", LD, 5, 0, "5", "5|C501|wrong|" + LD + "|2526|", false));
            Assert.Null(MobileLogin("cmobilepassword"));
        }

        [Fact]
        public void CheckAccessNsdlNeedsTheBackOfficePasswordRow()
        {
            InsertRows();
            // Only the back-office password row goes, the tblclmast account stays, so the refusal
            // has to come from the missing password row.
            Db.Exec("dpnsdl", "delete from tblclbackoffdetails where nfirmnumber = 5");
            Assert.Equal("01~User Details not Found, Access Denied", new TelteZaClass().CheckAccess("NSDL", "IN30550155000501", "NS@501", "", 5, 0, "5", "", false));
        }

        [Fact]
        public void CheckAccessGivesAClientWithoutAnyPasswordNoGuessableOne()
        {
            InsertRows();
            // With no mobile row and an empty client-level password, every password must be
            // refused, the client code itself included, until one is set.
            Db.Exec("ldbo", "delete from tblmobilelogin where cclientcode = 'C501'; update clemaildetail set cclientlevelpassword = '' where firmnumber = '5' and oowncode = 'C501'");
            const string NotSet = "01~Message : Password Not Set, Set Your Password using Change Password Option";
            Assert.Equal(NotSet, new TelteZaClass().CheckAccess("LD", "C501", "any", LD, 5, 0, "5", "5|C501|any|" + LD + "|2526|", false));
            Assert.Equal(NotSet, new TelteZaClass().CheckAccess("LD", "C501", "C501", LD, 5, 0, "5", "5|C501|C501|" + LD + "|2526|", false));
            // An empty current password lets ChangePassword set the password without checking an
            // old one, after which the new password logs in.
            Assert.StartsWith("99~Password Changed Successfully", new TelteZaClass().ChangePassword("5", "C501", "", "Set@501", "LD", LD));
            Assert.StartsWith("99|TelteZa Five~TZ5~2526||T501|99~Last Login as on : ", new TelteZaClass().CheckAccess("LD", "C501", "Set@501", LD, 5, 0, "5", "5|C501|Set@501|" + LD + "|2526|", false));
        }

        [Fact]
        public void CheckAccessLogsInAClientWhoseBranchesHaveNoAddress()
        {
            InsertRows();
            // With every firm-5 branch row gone, the address segment between the branch code and
            // the date is empty but the login still succeeds.
            Db.Exec("ldbo", "delete from branch where firmnumber = '5'");
            Assert.StartsWith("99|TelteZa Five~TZ5~2526||T501|99~Last Login as on : 01-04-2025 10:15:00AM|Mr. Ravi Kumar~T501~B5||01/04/2025~",
                new TelteZaClass().CheckAccess("LD", "C501", "Pass@501", LD, 5, 0, "5", LoginSql, false));
        }

        [Fact]
        public void SingleLoginAccessAnswersTheErrorOfItsLoginCheck()
        {
            InsertRows();
            // A login row without an attempts count: counting the wrong password fails.
            Db.Exec("ldbo", "update tblmobilelogin set nattemptsleft = null where cclientcode = 'C501'");
            // The error is answered as '01~Error : ' plus a message instead of thrown, so only the
            // prefix is asserted.
            Assert.StartsWith("01~Error : ", new TelteZaClass().SingleLoginAccess("5", "C501", "wrong", LD, "5|C501|wrong|" + LD + "|2526|"));
        }

        [Fact]
        public void ChangePasswordWithoutTheCurrentOneReportsAFailedUpdate()
        {
            InsertRows();
            // A MySQL trigger refuses any update of C501's tblmobilelogin row with SQLSTATE 45000,
            // so the update inside ChangePassword fails; it is dropped first in case an aborted
            // run left it behind.
            Db.Exec("ldbo", "drop trigger if exists tz_login5_fail; create trigger tz_login5_fail before update on tblmobilelogin for each row begin "
                + "if new.cclientcode = 'C501' then signal sqlstate '45000' set message_text = 'update refused'; end if; end");
            try
            {
                Assert.StartsWith("01~Change Password Failed", new TelteZaClass().ChangePassword("5", "C501", "", "Reset@501", "LD", LD));
            }
            finally
            {
                // Dropping the trigger in finally keeps it from breaking later tests that update
                // the same row.
                Db.Exec("ldbo", "drop trigger tz_login5_fail");
            }
            // The stored password is still the seeded one, so the failed change did not alter it.
            Assert.Equal("Pass@501", MobileLogin("cmobilepassword"));
        }

        [Fact]
        public void ChangePasswordSetsTheNewMobilePassword()
        {
            InsertRows();
            // tests/App.config has SamePwdforCLandMobile "Y": the client-level password follows the mobile one.
            Assert.StartsWith("99~Password Changed Successfully", new TelteZaClass().ChangePassword("5", "T501", "Pass@501", "New@501", "LD", LD));
            // Changing by terminal code T501 updates client C501's row.
            Assert.Equal("New@501", MobileLogin("cmobilepassword"));
            Assert.Equal("New@501", Db.Scalar("ldbo", "select cclientlevelpassword from clemaildetail where firmnumber = '5' and oowncode = 'C501'"));

            // The old password no longer matches after the change; the expected text keeps its
            // trailing space.
            Assert.Equal("01~Current Password is Incorrect ", new TelteZaClass().ChangePassword("5", "T501", "Pass@501", "Other@501", "LD", LD));

            // An empty current password skips the check and still updates both stored passwords.
            Assert.StartsWith("99~Password Changed Successfully", new TelteZaClass().ChangePassword("5", "C501", "", "Reset@501", "LD", LD));
            Assert.Equal("Reset@501", MobileLogin("cmobilepassword"));
            Assert.Equal("Reset@501", Db.Scalar("ldbo", "select cclientlevelpassword from clemaildetail where firmnumber = '5' and oowncode = 'C501'"));

            // A client who never logged in (no tblmobilelogin row) gets the account check's own answer.
            Db.Exec("ldbo", "delete from tblmobilelogin where cclientcode = 'C501'");
            // The answer is just 02, with no message, when the client has no tblmobilelogin row.
            Assert.Equal("02", new TelteZaClass().ChangePassword("5", "C501", "Reset@501", "Next@501", "LD", LD));
        }
    }
}
