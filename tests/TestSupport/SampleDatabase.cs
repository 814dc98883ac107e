/*
 * Prepares a sample database for tests. It copies the AtlasDB folder from the test output
 * directory into a given folder, deletes the copied SQLite file and builds a new one in its place.
 * CreateDatabase first runs schema.sql on a raw SQLite connection, then saves rows through the
 * generated DataAccessAdapter on the same connection string, so the schema has to exist before any
 * entity is saved.
 */
using System;
using System.Data.SQLite;
using System.IO;
using CyriRen.Atlas.DBGeneratedCode.DatabaseSpecific;
using CyriRen.Atlas.DBGeneratedCode.EntityClasses;

namespace TestSupport
{
    /// <summary>The Atlas DB sample project beside the tests, with a fresh SQLite database made from 031's schema.sql.</summary>
    public static class SampleDatabase
    {
        /// <summary>
        /// Copies the sample project (AtlasDB) into the folder and replaces its database by one with the
        /// rows saved below through the generated DataAccessAdapter; returns its connection string.
        /// </summary>
        public static string Create(string folder)
        {
            // CopyFolder copies without overwrite, so a folder that already holds an AtlasDB copy
            // makes File.Copy throw.
            CopyFolder(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AtlasDB"), Path.Combine(folder, "AtlasDB"));
            string database = Path.Combine(folder, "AtlasDB", "AtlasDB.sqlite");
            // File.Delete does nothing when the file is absent, and SQLite creates a new file when
            // the connection opens.
            File.Delete(database);
            string connectionString = "Data Source=" + database + ";Version=3;";
            CreateDatabase(connectionString);
            return connectionString;
        }

        private static void CopyFolder(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (string file in Directory.GetFiles(from)) File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
            // Recurses into each subfolder, rebuilding the whole tree below the target.
            foreach (string folder in Directory.GetDirectories(from)) CopyFolder(folder, Path.Combine(to, Path.GetFileName(folder)));
        }

        /// <summary>Groups 10 and 20; customers 4000 and 4001 in group 10, 4002 in group 20; five transactions.</summary>
        private static void CreateDatabase(string connectionString)
        {
            using (var connection = new SQLiteConnection(connectionString))
            using (var command = connection.CreateCommand())
            {
                connection.Open();
                // The whole schema script is sent as one command text.
                command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "schema.sql"));
                command.ExecuteNonQuery();
            }
            using (var adapter = new DataAccessAdapter(connectionString))
            {
                adapter.SaveEntity(new CustgroupEntity("10", "ceu") { Name = "Wholesale" });
                adapter.SaveEntity(new CustgroupEntity("20", "ceu") { Name = "Retail" });
                var customers = new[]
                {
                    new CusttableEntity("4000", "ceu") { Name = "Light and Design", Custgroup = "10", Blocked = 0 },
                    new CusttableEntity("4001", "ceu") { Name = "Forest Wholesales", Custgroup = "10", Blocked = 1 },
                    new CusttableEntity("4002", "ceu") { Name = "Sunset Retail", Custgroup = "20", Blocked = 0 }
                };
                // Transactions are attached to customers, not saved separately. Amount minus
                // settled amount gives 1000 for 4000 (1000 + 0), 450 for 4001 and 250 for 4002
                // (200 + 50). By group that is 1450 for group 10 and 250 for group 20.
                customers[0].CusttransNav.Add(new CusttransEntity { Recid = 1, Voucher = "INV-1", Amountmst = 1200m, Settleamountmst = 200m });
                customers[0].CusttransNav.Add(new CusttransEntity { Recid = 2, Voucher = "INV-2", Amountmst = 800m, Settleamountmst = 800m });
                customers[1].CusttransNav.Add(new CusttransEntity { Recid = 3, Voucher = "INV-3", Amountmst = 450m, Settleamountmst = 0m });
                customers[2].CusttransNav.Add(new CusttransEntity { Recid = 4, Voucher = "INV-4", Amountmst = 300m, Settleamountmst = 100m });
                customers[2].CusttransNav.Add(new CusttransEntity { Recid = 5, Voucher = "INV-5", Amountmst = 50m, Settleamountmst = 0m });
                foreach (var customer in customers) adapter.SaveEntity(customer);
            }
            // Releases pooled connections so none keeps the new database file open after Create
            // returns.
            SQLiteConnection.ClearAllPools();
        }
    }
}
