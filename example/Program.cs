/*
 * Runs one log-on cycle from the command line. It initializes the shared Session with the product
 * information and an entity context built from its Dsn, logs on with the name and password, and
 * selects the company. It then reads the user's rights for that company, prints them and logs off.
 * Exit code 0 means success, 1 an exception inside the log-on block, and 2 a wrong argument count.
 */
namespace Tallatix.Example
{
    using System;
    using System.Collections.Generic;
    using Tallatix.BusinessComponents.Core.Objects;
    using Tallatix.BusinessComponents.Environment.Objects.Pro;
    using Valvavel.Core.Persistence;

    /// <summary>
    /// Plays the Tallatix application: logs on, selects a company, shows the user with the rights and logs off.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine(@"usage: Tallatix.Example.exe NAME PASSWORD COMPANY-ID (a NAME of the form DOMAIN\user logs on with Windows credentials)");
                return 2;
            }

            Information information = new Information();
            // The Session is initialized before any log-on or user object exists, because
            // LogOnBase and UserBase reach the information and context through Session.Instance.
            Session.Instance.Initialize(information, new EntityContext(information.DatabaseInformation[DatabaseInformationParameter.Dsn]));
            try
            {
                using (LogOnPro logOn = new LogOnPro())
                {
                    logOn.StartDatabase();
                    if (args[0].Contains(@"\"))
                    {
                        logOn.LogOnWithWindowsUserCredentials(args[0], args[1]);
                    }
                    else
                    {
                        logOn.LogOn(args[0], args[1]);
                    }

                    // A non-numeric COMPANY-ID such as abc makes int.Parse throw a
                    // FormatException, which the catch below reports as exit code 1.
                    logOn.SelectCompany(int.Parse(args[2]));
                    User user = new User();
                    user.Init(logOn.UserId);
                    user.ReadRights(logOn.CompanyId);
                    Console.WriteLine("{0}: {1} (user {2}) works in company {3}", information.ApplicationName, user.Name, user.Id, logOn.CompanyId);
                    foreach (KeyValuePair<int, int> right in user.MapRights)
                    {
                        Console.WriteLine("right {0}: {1}", right.Key, right.Value);
                    }

                    logOn.LogOff();
                }
            }
            catch (Exception e)
            {
                // Only the exception's type name and message are printed, and by this point the
                // using block has already disposed logOn.
                Console.Error.WriteLine("{0}: {1}", e.GetType().Name, e.Message);
                return 1;
            }

            return 0;
        }
    }
}
