/*
 * Asks an Access database, through the ACE OLE DB provider, whether any test result row has a
 * given serial number. Connection or query errors are not caught and reach the caller.
 */
using System.Data.OleDb;

namespace Lib_IQ_EoL
{
    static class LaserTestToDB
    {
        private const string dbPath = @"M:\Operations\Lab\Programme\HubmagnetLaserTest\Data\LaserTestDB.accdb"; // Update with your database path
        public static bool CheckIfRecordExists(string serialNumber)
        {
            bool recordExists = false;
            string connectionString = $"Provider=Microsoft.ACE.OLEDB.12.0;Data Source={dbPath};";

            using (OleDbConnection connection = new OleDbConnection(connectionString))
            {
                connection.Open();
                string query = "SELECT COUNT(*) FROM TestResults WHERE SerialNumber = @SerialNumber";
                using (OleDbCommand command = new OleDbCommand(query, connection))
                {
                    // OLE DB binds parameters by position, so this value fills the single
                    // placeholder whatever its name.
                    command.Parameters.AddWithValue("@SerialNumber", serialNumber);
                    // COUNT(*) is read as an int, so any count above zero means true.
                    recordExists = (int)command.ExecuteScalar() > 0;
                }
            }

            return recordExists;
        }
    }
}
