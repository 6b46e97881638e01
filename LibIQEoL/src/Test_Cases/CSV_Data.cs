/*
 * Reads a semicolon-separated text file into named columns of doubles. Parsing takes the third
 * line as the date and finds the header row. It then creates two leading columns for segment and
 * point numbers plus one per header, and parses each line from the sixth on. Row fields are
 * matched to columns by position, so AddHeaders must run before ParseLine.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Lib_IQ_EoL.Test_Cases
{
    public class CSV_Data
    {
        public string Filename;
        public int TestCaseNo;
        public string DataDate = "";
        public List<CSVD> data = new List<CSVD>();
        public CSV_Data()
        {
        }
        public CSV_Data(string fName)
        {
            ParseFile(fName);
        }

        private void ParseFile(string fName)
        {
            this.Filename = fName;
            try
            {
                this.TestCaseNo = 0;
            }
            catch (Exception xe)
            {
                Console.WriteLine("Can not parse test case no:" + xe.Message);
            }
            try
            {
                string[] lines = File.ReadAllLines(fName);
                // A short file throws here, and the catch hands the exception on to the caller.
                this.DataDate = lines[2];
                AddHeaders(lines);
                for (int i = 5; i < lines.Length; i++)
                {
                    ParseLine(lines[i]);
                }
            }
            catch (Exception FAIL)
            {
                Console.WriteLine(FAIL.Message);
                throw;
            }
        }
        public void AddHeaders(string[] lines)
        {
            this.data.Add(new CSVD("Segment No", this.DataDate));
            this.data.Add(new CSVD("Point No", this.DataDate));
            int headerRowNo = 4;
            for (int i = 0; i < 10; i++)
            {
                // The first of the first ten lines that starts with ';' is taken as the header
                // row, and row 4 is the default; a file shorter than ten lines with no such line
                // throws here.
                if (lines[i].StartsWith(";")) { headerRowNo = i; break; }
            }
            //try to find the line with headers            
            string[] headers = lines[headerRowNo].Split(';');
            // The first and last header fields are skipped: ";A;B;" splits into four fields and
            // adds A and B, giving four columns, which equals the field count ParseLine compares
            // against.
            for (int i = 1; i < headers.Length - 1; i++) { this.data.Add(new CSVD(headers[i], this.DataDate)); }
        }
        public void ParseLine(string l)
        {
            string[] theLine = l.Split(';');
            // Rows whose field count differs from the column count are logged and dropped.
            if (theLine.Length == this.data.Count)
            {
                string[] segPnt = theLine[0].Split('|');
                // Without exactly one '|', the two leading columns get nothing for this row while
                // the value columns still do, so column lengths can differ.
                if (segPnt.Length == 2)
                {
                    this.data[0].Data.Add(int.Parse(segPnt[0]));
                    this.data[1].Data.Add(int.Parse(segPnt[1]));
                }
                for (int i = 1; (i < theLine.Length - 1); i++)
                {
                    // Field i goes to column i+1 because field 0 filled both leading columns.
                    this.data[i + 1].Data.Add(ParseDouble(theLine[i]));
                }
                return;
            }
            else
            {
                Console.WriteLine("Data Length does not match the headers");
            }
        }
        public static double ParseDouble(string str)
        {
            double result = 0;
            // Commas become dots so decimal-comma values parse under the invariant culture; text
            // that still fails yields 0.
            double.TryParse(str.Replace(",","."), NumberStyles.Any, CultureInfo.InvariantCulture, out result);
            return result;
        }

    }
    public class CSVD
    {
        public string DataName;
        public string DataDate;
        public List<double> Data = new List<double>();
        public CSVD(string dataName, string dataDate)
        {
            this.DataName = dataName;
            this.DataDate = dataDate;
        }
    }
}
