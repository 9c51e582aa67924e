/*
 * Runs the library's three jobs on a SQLite database and prints each data set as XML:
 * dotnet run --project example -- DATABASE BEGIN END [WHERE]
 */
using System;
using System.Data.OleDb;
using System.Globalization;
using solrilor.storage.hardware;

namespace example
{
    public class Program
    {
        /// <summary>
        /// Expects the database path, period begin and period end as its first three arguments, and
        /// an optional fourth argument. Too few arguments throw before any connection opens.
        /// </summary>
        public static void Main(string[] args)
        {
            // The invariant culture makes the date strings parse the same way whatever the
            // machine's regional settings are.
            DateTime begin = DateTime.Parse(args[1], CultureInfo.InvariantCulture);
            DateTime end = DateTime.Parse(args[2], CultureInfo.InvariantCulture);
            string whereClause = args.Length > 3 ? args[3] : "";

            using (OleDbConnection connection = new OleDbConnection("Data Source=" + args[0]))
            {
                connection.Open();
                // All three jobs read through this one transaction, and Commit runs only after all
                // three data sets have been printed. An exception in any job skips Commit.
                using (OleDbTransaction transaction = connection.BeginTransaction())
                {
                    Console.WriteLine("Hardware summary:");
                    new SummaryFetcher().fetch(connection, transaction, begin, end, false).WriteXml(Console.Out);
                    Console.WriteLine();
                    Console.WriteLine("Billing by current links:");
                    new BillingFetcher().fetch(connection, transaction, begin, end, false, false, whereClause).WriteXml(Console.Out);
                    Console.WriteLine();
                    Console.WriteLine("Billing by link history:");
                    // The call above differs only in its sixth argument, which picks current links
                    // (false) or link history (true), as the printed headings say.
                    new BillingFetcher().fetch(connection, transaction, begin, end, false, true, whereClause).WriteXml(Console.Out);
                    Console.WriteLine();
                    transaction.Commit();
                }
            }
        }
    }
}
