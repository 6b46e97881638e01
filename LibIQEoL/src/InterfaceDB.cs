/*
 * Reads and writes an Access database through the ACE OLE DB provider. The file is
 * cfg.DatabasePath, or cfg.CalibToolsPath for the tool logs. Each method opens its own connection,
 * loads a whole table into a DataSet or runs one parameterized command, and closes the connection
 * in finally. A serial-number lookup takes two passes: GetDataWithSerialNo reads the serial column
 * to find the row position, then GetRow reloads the table and copies that row into cfg.DB_Result.
 * Both reads therefore rely on SELECT * returning rows in the same order. Errors are mostly
 * written to the console and returned as false or empty results.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Windows;

namespace Lib_IQ_EoL
{
    public class InterfaceDB
    {
        /// <summary>
        /// The serial column depends on the device type: VTIQ and PELTIER have their own columns,
        /// and every other type uses the MARS iQ column. If a serial number appears twice, IndexOf
        /// picks the first row. A missing serial gives −1 and returns false.
        /// </summary>
        public static bool GetDataWithSerialNo(TestConfig cfg, string serNo)
        {
            bool retVal = false;
            string fieldname = "Serien-Nr MARS iQ";
            if (cfg.DevType == LibENET.eDevType.VTIQ)
            {
                fieldname = "Serien-Nr VTiQ";
            }
            else if (cfg.DevType == LibENET.eDevType.PELTIER)
            {
                fieldname = "Serien-Nr";

            }

            List<string> serNoList = new List<string>();

            // The return value is ignored, but if reading fails serNoList stays empty, so ind is
            // −1 and the method returns false.
            ReadDevSerialNos(cfg, fieldname, ref serNoList);
            int ind = serNoList.IndexOf(serNo);
            if (ind >= 0)
            {

                if (GetRow(cfg, ind))
                {
                    retVal = true;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Every query in this class builds its SQL from these public static names, so changing
        /// them redirects all reads and writes.
        /// </summary>
        public static string TabName = "Tab_Gerätedaten";
        public static string TabNamePrufer = "Tab_Personal";
        public static string TabNameRevs = "Tab_Revisionsstand";

        /// <summary>
        /// Builds one "revision - change text" entry per row by pairing the Revision and Änderung
        /// columns by position. The list is cleared first, so after an error it holds only the rows
        /// added before the failure.
        /// </summary>
        public static bool ReadRevisions(TestConfig cfg, ref List<string> list)
        {
            bool retVal = false;
            list.Clear();
            var dbPath = cfg.DatabasePath;
            string conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source = " + dbPath;
            string sqlQuery = "SELECT * FROM " + TabNameRevs;

            OleDbConnection con = new OleDbConnection(conString);
            OleDbDataAdapter sda = new OleDbDataAdapter(sqlQuery, con);

            DataSet ds = new DataSet();
            try
            {

                con.Open();
                sda.Fill(ds, TabNameRevs);
                var revs = (from r in ds.Tables[0].AsEnumerable()
                            select r.Field<int>("Revision")).ToList();
                var revText = (from r in ds.Tables[0].AsEnumerable()
                               select r.Field<string>("Änderung")).ToList();
                for (var i = 0; i < revs.Count; i++)
                {
                    list.Add(revs[i].ToString() + " - " + revText[i]);
                }
                retVal = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                // Returning from the catch still runs the finally block, so the connection is
                // closed on this path too.
                return retVal;
            }
            finally
            {
                con.Close();
            }
            return retVal;
        }


        public static bool ReadDevSerialNos(TestConfig cfg, string ModSerNoStr, ref List<string> listSerNos)
        {

            return ReadField(cfg, TabName, ModSerNoStr, ref listSerNos);
        }

        public static bool ReadPruferNames(TestConfig cfg, ref List<string> listPrufer)
        {

            return ReadField(cfg, TabNamePrufer, "Nachname Prüfer", ref listPrufer);
        }

        public static bool GetFNOption(TestConfig cfg, ref List<string> isFnOptionChecked)
        {
            return ReadField(cfg, TabName, "NF-Option", ref isFnOptionChecked);
        }

        /// <summary>
        /// Loads the whole table and replaces listField with the named column's values in row
        /// order; a DBNull cell becomes null. On failure listField keeps its previous contents, and
        /// a message box is shown as well as the console message.
        /// </summary>
        static bool ReadField(TestConfig cfg, string tab, string fieldName, ref List<string> listField)
        {
            bool retVal = false;

            var dbPath = cfg.DatabasePath;
            string conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source = " + dbPath;

            string sqlQuery = "SELECT * FROM " + tab;

            OleDbConnection con = new OleDbConnection(conString);
            OleDbDataAdapter sda = new OleDbDataAdapter(sqlQuery, con);

            DataSet ds = new DataSet();
            try
            {

                con.Open();
                sda.Fill(ds, tab);
                listField = (from r in ds.Tables[0].AsEnumerable()
                             select r.Field<string>(fieldName)).ToList();
                retVal = true;
            }
            catch (Exception e)
            {
                MessageBox.Show("Fatal error:" + e.Message);
                Console.WriteLine(e.Message);
                return retVal;
            }
            finally
            {
                con.Close();
            }

            return retVal;
        }


        /// <summary>
        /// rowNo is a position in the unsorted SELECT * result, and a position out of range throws
        /// inside the try, giving false. Column cnt is written to DB_Result entry cnt, so DB_Result
        /// needs at least as many entries as the table has columns. Otherwise the copy throws
        /// partway, leaving the earlier entries overwritten. DBNull cells become empty strings.
        /// </summary>
        public static bool GetRow(TestConfig cfg, int rowNo)
        {
            bool retVal = false;

            var dbPath = cfg.DatabasePath;
            string conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source = " + dbPath;

            string sqlQuery = "SELECT * FROM " + TabName;

            OleDbConnection con = new OleDbConnection(conString);
            OleDbDataAdapter sda = new OleDbDataAdapter(sqlQuery, con);

            DataSet ds = new DataSet();
            try
            {

                con.Open();
                sda.Fill(ds, TabName);

                DataRow dr = ds.Tables[0].Rows[rowNo];

                if (dr != null)
                {
                    for (int cnt = 0; cnt < dr.ItemArray.Length; cnt++)
                    {
                        cfg.DB_Result[cnt].Value = dr.ItemArray[cnt].ToString();

                    }

                    retVal = true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return retVal;
            }
            finally
            {
                con.Close();
            }

            return retVal;
        }



        public static bool WriteFieldBySerNo(TestConfig cfg, string serNo, string fieldName, string valToWrite)
        {
            bool retVal = false;

            var dbPath = cfg.DatabasePath; 
            string conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source = " + dbPath;
            OleDbConnection con = new OleDbConnection(conString);

            string SQLUpdate = ("UPDATE " + TabName);

            SQLUpdate = SQLUpdate + " SET [" + fieldName + "] = @CFName";

            switch (cfg.DevType)
            {
                
                case LibENET.eDevType.MARS:
                    SQLUpdate = SQLUpdate + " WHERE [Serien-Nr MARS iQ] = @CID";
                    break;
                case LibENET.eDevType.VTIQ:
                    SQLUpdate = SQLUpdate + " WHERE [Serien-Nr VTiQ] = @CID";
                    break;
                case LibENET.eDevType.PELTIER:
                    SQLUpdate = SQLUpdate + " WHERE [Serien-Nr] = @CID";
                    break;
                // Device types without a serial column here return false before any connection is
                // opened.
                default:
                    return false;
             }

            OleDbCommand Cmd = new OleDbCommand(SQLUpdate, con);

            OleDbParameter pram = new OleDbParameter("@CFName", valToWrite);
            Cmd.Parameters.Add(pram);
            pram = new OleDbParameter("@CID", serNo);
            Cmd.Parameters.Add(pram);

            try
            {
                con.Open();
                Cmd.ExecuteNonQuery();
                retVal = true;

            }
            catch (Exception e)
            {
                Console.WriteLine("Error Writing Parameter: " + fieldName + System.Environment.NewLine + "Details:" + e.ToString());
                return retVal;

            }
            finally
            {
                con.Close();
            }

            return retVal;
        }


        /// <summary>
        /// Works like the string overload, except the value goes in as a double parameter.
        /// </summary>
        public static bool WriteFieldBySerNo(TestConfig cfg, string serNo, string fieldName, double valToWrite)
        {
            bool retVal = false;

            var dbPath = cfg.DatabasePath;
            string conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source = " + dbPath;
            OleDbConnection con = new OleDbConnection(conString);

            string SQLUpdate = ("UPDATE " + TabName);

            SQLUpdate = SQLUpdate + " SET [" + fieldName + "] = @CFName";

            switch (cfg.DevType)
            {

                case LibENET.eDevType.MARS:
                    SQLUpdate = SQLUpdate + " WHERE [Serien-Nr MARS iQ] = @CID";
                    break;
                case LibENET.eDevType.VTIQ:
                    SQLUpdate = SQLUpdate + " WHERE [Serien-Nr VTiQ] = @CID";
                    break;
                case LibENET.eDevType.PELTIER:
                    SQLUpdate = SQLUpdate + " WHERE [Serien-Nr] = @CID";
                    break;
                default:
                    return false;
            }

            OleDbCommand Cmd = new OleDbCommand(SQLUpdate, con);

            OleDbParameter pram = new OleDbParameter("@CFName", valToWrite);
            Cmd.Parameters.Add(pram);
            pram = new OleDbParameter("@CID", serNo);
            Cmd.Parameters.Add(pram);

            try
            {
                con.Open();
                Cmd.ExecuteNonQuery();
                retVal = true;

            }
            catch (Exception e)
            {
                Console.WriteLine("Error Writing Parameter: " + fieldName + System.Environment.NewLine + "Details:" + e.ToString());
                return retVal;

            }
            finally
            {
                con.Close();
            }

            return retVal;
        }

        /// <summary>
        /// The ? placeholder is bound by position, so the parameter's name plays no part. The
        /// serial number always goes into [Serien-Nr], whatever cfg.DevType is, and the other
        /// columns take the table's defaults.
        /// </summary>
        public static bool AddRow(TestConfig cfg, string SN)
        {
            bool retVal = false;
            var dbPath = cfg.DatabasePath;
            string conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source = " + dbPath;
            OleDbConnection con = new OleDbConnection(conString);

            try
            {
                
                OleDbCommand cmd = new OleDbCommand();
                cmd.CommandType = CommandType.Text;
                cmd.CommandText = "insert into "+TabName+" ([Serien-Nr]) values (?)";
                
                cmd.Parameters.AddWithValue("@Serien-Nr", SN);
                cmd.Connection = con;
                con.Open();
                cmd.ExecuteNonQuery();
                retVal = true;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
            finally
            {
                con.Close();
            }
            return retVal;
        }
        
        /// <summary>
        /// Only opens and closes a connection to test the path. On failure it shows an error box
        /// that names the path and returns false.
        /// </summary>
        public static  bool CheckDatabaseAccess(string path)
        {
            bool retVal = false;
            string conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source = " + path;
            OleDbConnection con = new OleDbConnection(conString);
            try
            {
                con.Open();
                retVal = true;
                con.Close();
            }
            catch(Exception e)
            {
                Console.WriteLine("Could not connect to database!");
                Console.WriteLine(e.Message);
                MessageBox.Show(
                    "Could not connect to database!" + System.Environment.NewLine +
                    "Database is specified in the Config.txt file." + System.Environment.NewLine +
                    "Database not found in " + path + System.Environment.NewLine + 
                    "Exception details:" + e.Message, "Database Error", MessageBoxButton.OK, MessageBoxImage.Error);

            }
            return retVal;
        }

        /// <summary>
        /// Reads tabPruefmittel from the calibration-tools database and keeps each row whose
        /// txtMessbereich contains "Massenträgheit". For each such row it returns txtLog and
        /// txtLetzteKal joined by CRLF. On an error it returns the entries collected so far.
        /// </summary>
        public static List<string> GetCalibToolLogStrings(TestConfig cfg)
        {
            List<string> retLst = new List<string>();

            string fieldname = "txtMessbereich";
            string filterstr = "Massenträgheit";

            var dbPath = cfg.CalibToolsPath;
            string conString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source = " + dbPath;
            string sqlQuery = "SELECT * FROM tabPruefmittel";
            
            OleDbConnection con = new OleDbConnection(conString);
            OleDbDataAdapter sda = new OleDbDataAdapter(sqlQuery, con);

            DataSet ds = new DataSet();

            try
            {
                con.Open();
                // The DataSet table is given the name in TabName, but only Tables[0] is read
                // afterwards, so the name has no effect.
                sda.Fill(ds, TabName);
                {
                    foreach (DataRow item in ds.Tables[0].Rows)
                    {
                        // string.Contains compares ordinally and is case-sensitive, so only that
                        // exact spelling matches.
                        if(item[fieldname].ToString().Contains(filterstr))
                        {
                            retLst.Add(item["txtLog"].ToString() + "\r\n" + item["txtLetzteKal"].ToString());
                            Console.WriteLine(item["txtLog"].ToString());
                        }
                        
                    }
                    
                }
            }
            catch(Exception e)
            {
                Console.WriteLine(e.Message);
                return retLst;
            }
            finally
            {
                con.Close();
            }

            return retLst;
        }

    }
}
