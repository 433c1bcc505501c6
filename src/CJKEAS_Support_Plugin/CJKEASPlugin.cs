/*
 * Runs the CJK font workflow for a Praxis install folder: it asks fHandler for the CJK characters
 * and the target LOPs listed in Config.mdb, builds a 16-pixel LP font file in the font named in
 * the General table, installs that file in the Firmware folder and uploads it. The four public
 * entry points share the private steps Generator, MoveFiles and Uploader, and differ only in which
 * steps they run and whether a duplicate check gates generation. Every path is built by appending
 * the fixed sub-locations in the fields below to the folder passed in. Each public method returns
 * 0 as soon as a step fails.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using Microsoft.Win32;
using CJKEAS_Support_PluginInterface;
using EASLOPFontGenerator;

namespace CJKEAS_Support_Plugin
{
    public class CJKEASPlugin : CJKEAS_IPlugin
    {
        /// <summary>
        /// Full pipeline with a duplicate gate: extraction, target list, duplicate check against
        /// the folder \Setup\CJKEAS\Debug\, generation, file move and upload, in that order. An
        /// empty character list or target list ends the run with 0 before any file is touched. On
        /// success the result is whatever Uploader returns.
        /// </summary>
        public int DynamicLPGen(string sPraxisFolderLoc)
        {
            Console.WriteLine("Extracting from database CJK characters within range: 0x3000 - 0xFFFF.");
            LinkedList<Char> llCJKList = fHandler.LOPLanguagExtraction(sPraxisFolderLoc + sPraxisSubLocConfigFile);
            if (llCJKList.Count == 0)
            {
                Console.WriteLine("No alt fonts detected within Unicode range 0x3000 - 0xFFFF");
                return 0;
            }

            Console.WriteLine("Checking database for CJK enabled EAS LOPs");
            LinkedList<string> llXPs = fHandler.IdentifyXPs(sPraxisFolderLoc + sPraxisSubLocConfigFile);
            if (llXPs.Count == 0)
            {
                Console.WriteLine("Error reading databse or no LOPs configured to accept CJK.");
                return 0;
            }
            // IsDuplicateList gets llCJKList by ref and returns 1 when the run should stop; any
            // other value lets generation go ahead.
            if (fHandler.IsDuplicateList(ref llCJKList, sPraxisFolderLoc + sPraxisSubLocExistingList) == 1)
            {
                Console.WriteLine("List of fonts to generate is a duplicate or contained within existing fonts.");
                return 0;
            }
            int iRetVal = 0;
            iRetVal = Generator(ref llCJKList, sPraxisFolderLoc);
            if (iRetVal == 0)
            {
                Console.WriteLine("Error:Could not successfully generate Font Files.");
                return iRetVal;
            }
            // A failed backup or copy stops the run, so no stale firmware file is uploaded.
            if (MoveFiles(sPraxisFolderLoc) != 1)
            {
                return 0;
            }
            Console.WriteLine("Uploading Font Files to EAS LOPs.");
            iRetVal = Uploader(ref llXPs, sPraxisFolderLoc);
            if (iRetVal == 0)
            {
                Console.WriteLine("Error: Could not successfully upload fonts to LOPS.");
                return iRetVal;
            }
            return iRetVal;
        }
        /// <summary>
        /// Generates and installs the LP file without reading the target list, without the
        /// duplicate check and without uploading, so it rebuilds even when the character set is
        /// unchanged. Returns 1 only when both Generator and MoveFiles return 1.
        /// </summary>
        public int ForceGenOnly(string sPraxisFolderLoc)
        {
            Console.WriteLine("Extracting Fonts");
            LinkedList<char> llCJKList = fHandler.LOPLanguagExtraction(sPraxisFolderLoc + sPraxisSubLocConfigFile);
            if (llCJKList.Count == 0)
            {
                Console.WriteLine("No alt fonts detected within Unicode range 0x3000 - 0xFFFF");
                return 0;
            }
            if(Generator(ref llCJKList, sPraxisFolderLoc) !=1)
            {
                return 0;
            }
            if(MoveFiles(sPraxisFolderLoc) != 1)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Same sequence as DynamicLPGen minus the IsDuplicateList check, so files are regenerated
        /// and uploaded on every call that finds both characters and targets.
        /// </summary>
        public int ForceLPGenAndUpload(string sPraxisFolderLoc)
        {
            Console.WriteLine("Extracting from database CJK characters within range: 0x3000 - 0xFFFF.");
            LinkedList<Char> llCJKList = fHandler.LOPLanguagExtraction(sPraxisFolderLoc + sPraxisSubLocConfigFile);
            if (llCJKList.Count == 0)
            {
                Console.WriteLine("No alt fonts detected within Unicode range 0x3000 - 0xFFFF");
                return 0;
            }
            Console.WriteLine("List of CJK fonts extracted.");
            LinkedList<string> llXPs = fHandler.IdentifyXPs(sPraxisFolderLoc + sPraxisSubLocConfigFile);
            Console.WriteLine("Checking database for CJK enabled EAS LOPs");
            if (llXPs.Count == 0)
            {
                Console.WriteLine("Error reading databse or no LOPs configured to accept CJK.");
                return 0;
            }
            Console.WriteLine("List of LOPs extracted.");
            int iRetVal = 0;
            iRetVal = Generator(ref llCJKList, sPraxisFolderLoc);
            if(iRetVal == 0)
            {
                Console.WriteLine("Error:Could not successfully generate Font Files.");
                return iRetVal;
            }
            if(MoveFiles(sPraxisFolderLoc) != 1)
            {
                return 0;
            }
            Console.WriteLine("Uploading Font Files to EAS LOPs.");
            iRetVal = Uploader(ref llXPs, sPraxisFolderLoc);
            if(iRetVal == 0)
            {
                Console.WriteLine("Error: Could not successfully upload fonts to LOPS.");
                return iRetVal;
            }
            return iRetVal;
        }

        /// <summary>
        /// Uploads the file already at \Firmware\lp-lcd-cjk.bin without generating anything; it
        /// returns 0 when no targets are found or when Uploader returns 0.
        /// </summary>
        public int UploadOnly(string sPraxisFolderLoc)
        {
            LinkedList<string> llXPs = fHandler.IdentifyXPs(sPraxisFolderLoc + sPraxisSubLocConfigFile);
            Console.WriteLine("Checking database for CJK enabled EAS LOPs");
            if (llXPs.Count == 0)
            {
                Console.WriteLine("Error reading databse or no LOPs configured to accept CJK.");
                return 0;
            }
            Console.WriteLine("List of LOPs extracted.");
            int iRetVal = 0;
            Console.WriteLine("Uploading Font Files to EAS LOPs.");
            iRetVal = Uploader(ref llXPs, sPraxisFolderLoc);
            if (iRetVal == 0)
            {
                Console.WriteLine("Error: Could not successfully upload fonts to LOPS.");
                return iRetVal;
            }
            return iRetVal;
        }

        /// <summary>
        /// Fills a 16 x 16 pixel, size-16 SFontGenerationInfo with the font name from the General
        /// table and \Setup\ as output root, then calls fHandler.FontGenerator. That call's outcome
        /// is not checked, so success is judged only by PatchLPFile on
        /// \Setup\CJKEAS\Generated\lp-lcd-cjk.bin returning 1.
        /// </summary>
        private int Generator(ref LinkedList<Char> llCJKCharList, string sPraxisFolderLoc)
        {
            // ReadTableGeneral appends Config.mdb to this folder path, so with folder C:\P it
            // opens C:\P\Setup\Config.mdb, the same file as sPraxisSubLocConfigFile.
            string sFontType = ReadTableGeneral(sPraxisFolderLoc + sPraxisSubLocCJKLOP);
            SFontGenerationInfo SInfo;
            SInfo = default(SFontGenerationInfo);
            SInfo.iCharHeightPixels = 16;
            SInfo.iCharWidthPixels = 16;
            SInfo.iFontSize = 16;
            SInfo.sFontName = sFontType;
            SInfo.sOutputDir = sPraxisFolderLoc + sPraxisSubLocCJKLOP;
            SInfo.llCharacterList = llCJKCharList;

            Console.WriteLine("Generating EAS Fonts.");
            fHandler.FontGenerator(ref SInfo);
            if (fHandler.PatchLPFile(sPraxisFolderLoc + sPraxisSubLocLPFile) != 1)
            {
               Console.WriteLine("Error: Font Files not properly generated or patcher unable to patch.");
               return 0;
            }
            Console.WriteLine("Font files successfully generated.");
            return 1;
        }

        /// <summary>
        /// Passes the target list and the firmware-folder LP path to fHandler.UpLoadLPFiles and
        /// returns its result unchanged.
        /// </summary>
        private int Uploader(ref LinkedList<string> llXPList, string sPraxisFolderLoc)
        {
            return fHandler.UpLoadLPFiles(ref llXPList, sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc);
        }

        /// <summary>
        /// Installs the generated LP file in the Firmware folder. If the generated file is missing,
        /// nothing is done and 1 is still returned. Otherwise the current firmware file is moved to
        /// _lp-tft-cjk.bin only when that backup does not exist yet, so the first backup is kept
        /// across runs and later runs just replace the firmware file.
        /// </summary>
        private int MoveFiles(string sPraxisFolderLoc)
        {
            if(File.Exists(sPraxisFolderLoc + sPraxisSubLocLPFile))
            {
                if(File.Exists(sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc))
                {                   
                    if(!File.Exists(sPraxisFolderLoc + "\\Firmware\\_lp-tft-cjk.bin"))
                    {
                        try
                        {
                            File.Move(sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc, sPraxisFolderLoc + "\\Firmware\\_lp-tft-cjk.bin");
                        }
                        catch
                        {
                            Console.WriteLine("Error: Could not backup LP file in Firmware folder.");
                            Console.WriteLine("LP file can still be found in " + sPraxisFolderLoc + sPraxisSubLocLPFile);
                            return 0;
                        }
                    }
                }
                try
                {
                    // The firmware file is still here when a backup already existed; File.Copy
                    // without overwrite throws on an existing target, so the file is deleted
                    // first.
                    if (File.Exists(sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc))
                    {
                        File.Delete(sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc);
                    }
                    File.Copy(sPraxisFolderLoc + sPraxisSubLocLPFile, sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc);
                }
                catch
                {
                    Console.WriteLine("Error: Could not copy generated LP file to firmware folder.");
                    Console.WriteLine("LP file can still be found in " + sPraxisFolderLoc + sPraxisSubLocLPFile);
                    return 0;
                }
            }
            return 1;
        }

        /// <summary>
        /// Builds the OLE DB connection string for strPath + "Config.mdb", so strPath must end with
        /// a separator. A SysWow64 folder marks a 64-bit OS. Cases: x86 with no SysWow64 gives Jet
        /// 4.0; a 64-bit OS with the ACE 12 CLSID registered gives ACE 12; anything else, such as a
        /// 64-bit OS without ACE, falls through to Jet 4.0 opened with Share Deny None.
        /// </summary>
        private string GetDBConString(string strPath)
        {

            string strAceClsid = "";
            // The key's default value holds the provider's CLSID; a non-empty value counts as ACE
            // 12 being installed.
            RegistryKey rkACOLEDB = Microsoft.Win32.Registry.ClassesRoot.OpenSubKey("Microsoft.ACE.OLEDB.12.0\\CLSID");
            if (rkACOLEDB != null)
            {
                //Has ACE 12 OLEDB
                strAceClsid = rkACOLEDB.GetValue(null).ToString();
                rkACOLEDB.Close();
            }
            string Provider = "";
            string strProcArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToUpper();
            bool is64BitOS = false;
            if (Directory.Exists("C:\\Windows\\SysWow64"))
            {
                is64BitOS = true;
            }
            if (strProcArchitecture == "X86" && !is64BitOS)
            //32bit
            {
                Provider = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strPath + @"Config.mdb;Persist Security Info=True";
            }
            //64bit , has ACE 12 OLEDB, has microsoft acess package
            if (strAceClsid != "" & is64BitOS)
            {
                Provider = @"Provider =Microsoft.ACE.OLEDB.12.0;Data Source=" + strPath + @"Config.mdb;Persist Security Info=True";
            }
            if (Provider == "")
                Provider = @"Provider=Microsoft.Jet.OLEDB.4.0;Mode=Share Deny None;Data Source=" + strPath + @"Config.mdb;";

            return Provider;
        }


        /// <summary>
        /// Returns AltFontName from the General row with the lowest RevisionNumber, or "simsun"
        /// when the table has no rows or the value is null.
        /// </summary>
        private string ReadTableGeneral(string strPath)
        {
            string strAltFontName = null;
            // Errors from opening the connection or running the query are not caught here, so they
            // reach Generator's caller.
            using (OleDbConnection oConn = new OleDbConnection(GetDBConString(strPath)))
            {
                oConn.Open();
                OleDbDataReader oReader = null;
                OleDbCommand oCommand = new OleDbCommand("SELECT AltFontName from [General] Order by RevisionNumber ASC", oConn);
                oReader = oCommand.ExecuteReader();
                if (oReader.Read())
                {
                    // A DBNull value yields null through the as cast and so falls back to
                    // "simsun".
                    strAltFontName = oReader.GetValue(oReader.GetOrdinal("AltFontName")) as string;
                }
                oConn.Close();
            }
            if (strAltFontName == null)
            {
                strAltFontName = "simsun";
            }
            return strAltFontName;
        }

        /// <summary>
        /// Opens Config.mdb with Jet 4.0 directly rather than through GetDBConString. It returns
        /// the first non-null AltFontName in the order the provider returns General's rows. A
        /// failed connection or query, an empty table or all-null values give "simsun".
        /// </summary>
        private string GetFontFamily(string sPraxisFolderLoc)
        {
            string sDBPath = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + sPraxisFolderLoc + sPraxisSubLocConfigFile;
            DataSet dsDataSet = new DataSet();
            OleDbConnection cnDBConnection = null;
            try
            {
                cnDBConnection = new OleDbConnection(sDBPath);
                cnDBConnection.Open();
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: Failed to create a database connection. \n{0}", e.Message);
                return "simsun";
            }
            try
            {
                OleDbDataAdapter daCtrlAdap = new OleDbDataAdapter();
                OleDbCommand queryCtrlHlist = new OleDbCommand(@"SELECT [AltFontName] FROM [General]", cnDBConnection);
                daCtrlAdap.SelectCommand = queryCtrlHlist;
                daCtrlAdap.Fill(dsDataSet, "General");
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: Failed to get AltFontName from General Table. \n{0}", e.Message);
                return "simsun";
            }
            finally
            {
                // Runs on both the success path and the failed-query path, so the connection
                // opened above is closed before any return below.
                cnDBConnection.Close();
            }
            foreach (DataRow dwCurrRow in dsDataSet.Tables[0].Rows)
            {
                if (!DBNull.Value.Equals(dwCurrRow[0]))
                {
                    return (string)dwCurrRow[0];
                }
            }
            return "simsun";
        }

        /// <summary>
        /// All database reading, font generation, patching and uploading goes through this one
        /// instance.
        /// </summary>
        private FontHandler fHandler = new FontHandler();
        /// <summary>
        /// Each sub-location begins with a backslash and is appended straight to the folder passed
        /// to the public methods. This one also ends with a backslash because it is used both as
        /// the generation output root and as the folder that GetDBConString appends Config.mdb to.
        /// </summary>
        private string sPraxisSubLocCJKLOP = @"\Setup\";
        private string sPraxisSubLocConfigFile = @"\Setup\Config.mdb";
        /// <summary>
        /// A directory, not a file: EASLOPFontGen writes ExistingList.bin into CJKEAS\Debug\, and
        /// IsDuplicateList is given this folder path.
        /// </summary>
        private string sPraxisSubLocExistingList = @"\Setup\CJKEAS\Debug\";
        /// <summary>
        /// The generated file and its installed copy below share a file name; MoveFiles copies this
        /// one onto the other.
        /// </summary>
        private string sPraxisSubLocLPFile = @"\Setup\CJKEAS\Generated\lp-lcd-cjk.bin";
        private string sPraxisSubLocFirmwareLPLoc = @"\Firmware\lp-lcd-cjk.bin";
    }

}
