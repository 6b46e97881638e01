/*
 * Builds the version text shown for the end-of-line test. It reads the assembly version and the
 * build time stored in the assembly file's PE header. GetVersionInfo joins GetVersionNumber, which
 * shifts the Build part down by a fixed day count, with GetReleaseDate. GetReleaseDate reads the
 * COFF file header of the executing assembly's file and turns its TimeDateStamp into a local date.
 */
using LibENET;
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Lib_IQ_EoL
{
    public static class VersionInfo
    {
        /// <summary>
        /// Returns the build date read from the PE header of the assembly file.
        /// </summary>
        /// <param name="assembly">Assembly which we want to get the compile date</param>
        /// <returns>DateTime object whith build date</returns>
        
        
        private static DateTime GetBuildDateTime(System.Reflection.Assembly assembly)
        {
            // CodeBase is a file URI. Stripping the scheme, turning slashes into backslashes and
            // unescaping (for example %20 into a space) gives a Windows path for File.Exists and
            // FileStream.
            string assemblyPath = assembly.GetName().CodeBase;
            assemblyPath = assemblyPath.Replace("file:///", "");
            assemblyPath = assemblyPath.Replace("file:", "");
            assemblyPath = assemblyPath.Replace("/", "\\");
            assemblyPath = Uri.UnescapeDataString(assemblyPath);
            if (File.Exists(assemblyPath))
            {
                const int dataOffset = 60;
                const int peHeaderPointerSize = 4;

                // The buffer is large enough for the header struct and also for the 4-byte pointer
                // read into it first.
                byte[] imageFileHeaderBytes = new byte[Math.Max(Marshal.SizeOf(typeof(_IMAGE_FILE_HEADER)), peHeaderPointerSize)];

                using (FileStream stream = new FileStream(assemblyPath, FileMode.Open, FileAccess.Read))
                {
                    stream.Position = dataOffset;
                    // Offset 60 in the DOS header holds the 4-byte file position of the PE
                    // signature.
                    stream.Read(imageFileHeaderBytes, 0, peHeaderPointerSize);
                    stream.Position = BitConverter.ToUInt32(imageFileHeaderBytes, 0);
                    // This read consumes the 4-byte PE signature, and the next read then fills the
                    // buffer with the file header that follows it.
                    stream.Read(imageFileHeaderBytes, 0, peHeaderPointerSize);
                    stream.Read(imageFileHeaderBytes, 0, imageFileHeaderBytes.Length);
                }

                // The buffer is pinned so that PtrToStructure can copy from a fixed address, and
                // the finally block always frees the handle.
                var imageFileHeaderHandle = GCHandle.Alloc(imageFileHeaderBytes, GCHandleType.Pinned);

                _IMAGE_FILE_HEADER imageFileHeader;
                DateTime dtBuildDate;

                try
                {
                    imageFileHeader = (_IMAGE_FILE_HEADER)Marshal.PtrToStructure(imageFileHeaderHandle.AddrOfPinnedObject(), typeof(_IMAGE_FILE_HEADER));
                    // TimeDateStamp counts seconds since the Unix epoch; it is converted to ticks,
                    // added to the epoch and then moved to local time.
                    dtBuildDate = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1) + new TimeSpan(imageFileHeader.TimeDateStamp * TimeSpan.TicksPerSecond));
                }
                finally
                {
                    imageFileHeaderHandle.Free();
                }
                return dtBuildDate;
            }
            Console.WriteLine("Path not found:" + assemblyPath);
            // When the file cannot be found, the default DateTime is returned, and GetReleaseDate
            // formats it like any other date.
            return new DateTime();
        }
        public static string GetVersionInfo()
        {
            return "IQ End Of Line Test -- Version " + GetVersionNumber() + " -- Release Date = " + GetReleaseDate();
        }
        public static string GetVersionNumber()
        {
            return GetVersString(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
        }
        private static bool IsVersionSame(Version v1, Version v2)
        {
            bool bRet = false;
            // Compares Major, Minor and Build only; Revision is ignored.
            if (v1.Major == v2.Major && v1.Minor == v2.Minor && v1.Build == v2.Build)
            {
                bRet = true;
            }
            return bRet;
        }

        private static string GetVersString(Version versionCl)
        {
            string sRet = "";
            // Both strings have day and month equal to 1, so parsing does not depend on the
            // culture's order, and the result is 6575 days. A Build of 6700 is therefore shown as
            // 125.
            double DaysToSubtract = (System.DateTime.Parse("01-01-2018") - System.DateTime.Parse("01-01-2000")).Days;
            sRet = versionCl.Major.ToString() + "." + versionCl.Minor.ToString() + "." + (versionCl.Build - DaysToSubtract).ToString();
            return sRet;
        }

        public static string GetReleaseDate()
        {
            return VersionInfo.GetBuildDateTime(System.Reflection.Assembly.GetExecutingAssembly()).ToString("dd.MM.yyyy");
        }
        /// <summary>
        /// Field order and sizes follow the COFF IMAGE_FILE_HEADER layout, which is 20 bytes in
        /// total, so marshalling maps each field onto the bytes read from the file.
        /// </summary>
        private struct _IMAGE_FILE_HEADER
        {
            public ushort Machine;
            public ushort NumberOfSections;
            public uint TimeDateStamp;
            public uint PointerToSymbolTable;
            public uint NumberOfSymbols;
            public ushort SizeOfOptionalHeader;
            public ushort Characteristics;
        }
    }
}
