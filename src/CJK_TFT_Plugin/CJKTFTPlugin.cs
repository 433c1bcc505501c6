using System;
using System.Collections.Generic;
using TFTFontGenerator;
using System.Data.OleDb;
using System.Data;
using Microsoft.Win32;
using System.IO;
using System.Diagnostics;
using ExcelLibrary.SpreadSheet;
using ExcelLibrary.BinaryFileFormat;
namespace CJK_TFT_Plugin
{
    //The interface provided by Prism plugin project.
	using CJK_TFT_Plugin_Interface;
    /// <summary> This class is CJK TFT plugin project's implementation of a Prism compatible consumer of the Plugin Interface.
    /// This project, "CJK TFT Generator", follows the Plugin Interface to allow for PRISM to automatically call the DynamicLPGen function with the correct Installation folder location
    /// </summary>
    public class CJKTFTPlugin : CJKTFT_IPlugin
    {
        /// <summary>
        /// This is the implementation of the DynamicLPGen function, where we perform the needed instructoins to generate fonts and extract XP information,
        /// then upload files.
        /// </summary>
        /// <param name="sPraxisFolderLoc">The installation folder location of LOPS Praxis. This is called by the PRISM Version_Checker project </param>
        /// <returns> This function returns 1 upon success, 0 otherwise. </returns>
        public int DynamicLPGen(string sPraxisFolderLoc)
        {
            //Arrays to fill with XP #, and XP IP addresses to upload to!
            LinkedList<int> llXPNumbers = new LinkedList<int>();
            // Identifier fills both lists; each stays empty when the config database lists no
            // display units.
            LinkedList<string> llXPIPs = new LinkedList<string>();

            Identifier(sPraxisFolderLoc, ref llXPNumbers, ref llXPIPs);
            //Get a raw list of unsorted and potentially duplicate Unicode values
            System.Collections.Generic.LinkedList<char> llCJKCharList = Extractor(sPraxisFolderLoc, ref llXPNumbers);
            // Extractor returns null only when every source came back empty; the newline pair it
            // always seeds makes a zero count unlikely here.
            if (llCJKCharList == null || llCJKCharList.Count < 1)
            {
                Console.WriteLine("No CJK glyphs to generate.");
                return 0;
            }
            // Skipping generation when the list is already covered keeps a repeated plugin call
            // from rebuilding and re-uploading identical fonts.
            if (fHandler.IsDuplicateList(ref llCJKCharList, sPraxisFolderLoc + sPraxisSubLocExistingList) == 1)
            {
                Console.WriteLine("List of fonts to generate is a duplicate or contained within existing fonts.");
                return 0;
            }

            int iFontGenerated;
            // Generator returns 1 only when the language pack patch succeeded, so a failed patch
            // never reaches MoveFiles or the upload.
            iFontGenerated = Generator(ref llCJKCharList, sPraxisFolderLoc);
            if (iFontGenerated != 1)
            {
                return 0;
            }
            // A failed backup or copy stops the run, so no stale firmware file is uploaded.
            if (MoveFiles(sPraxisFolderLoc) != 1)
            {
                return 0;
            }
            //Check if we actually have XP IPs to upload to, if none this normally means that we are in a too early stage of the LOPS configuration
            //process. It was decided that this was not cause for an error.
            if (llXPIPs.Count < 1)
            {
                Console.WriteLine("No information on XPs to upload to");
                // Fonts are already generated and copied by this point, yet the caller is told 0
                // when there is nothing to upload to.
                return 0;
            }
            Uploader(ref llXPIPs, sPraxisFolderLoc);

            return 1;
        }

        /// <summary>
        /// Same steps as DynamicLPGen without the duplicate check and without the upload, so fonts
        /// are always rebuilt.
        /// </summary>
        public int ForceGenOnly(string sPraxisFolderLoc)
        {
           //Arrays to fill with XP #, and XP IP addresses to upload to!
            LinkedList<int> llXPNumbers = new LinkedList<int>();
            LinkedList<string> llXPIPs = new LinkedList<string>();

            Identifier(sPraxisFolderLoc, ref llXPNumbers, ref llXPIPs);
            //Get a raw list of unsorted and potentially duplicate Unicode values
            System.Collections.Generic.LinkedList<char> llCJKCharList = Extractor(sPraxisFolderLoc, ref llXPNumbers);
            if (llCJKCharList == null || llCJKCharList.Count < 1)
            {
                Console.WriteLine("No CJK glyphs to generate.");
                return 0;
            }

            int iFontGenerated;
            iFontGenerated = Generator(ref llCJKCharList, sPraxisFolderLoc);
            if (iFontGenerated != 1)
            {
                return 0;
            }
            if (MoveFiles(sPraxisFolderLoc) != 1)
            {
                return 0;
            }
            return 1;
        }

        /// <summary>
        /// Same steps as DynamicLPGen except the duplicate check is skipped, forcing a rebuild
        /// before uploading.
        /// </summary>
        public int ForceLPGenAndUpload(string sPraxisFolderLoc)
        {
            //Arrays to fill with XP #, and XP IP addresses to upload to!
            LinkedList<int> llXPNumbers = new LinkedList<int>();
            LinkedList<string> llXPIPs = new LinkedList<string>();

            Identifier(sPraxisFolderLoc, ref llXPNumbers, ref llXPIPs);
            //Get a raw list of unsorted and potentially duplicate Unicode values
            System.Collections.Generic.LinkedList<char> llCJKCharList = Extractor(sPraxisFolderLoc, ref llXPNumbers);
            if (llCJKCharList == null || llCJKCharList.Count < 1)
            {
                Console.WriteLine("No CJK glyphs to generate.");
                return 0;
            }

            int iFontGenerated;
            iFontGenerated = Generator(ref llCJKCharList, sPraxisFolderLoc);
            if (iFontGenerated != 1)
            {
                return 0;
            }
            if (MoveFiles(sPraxisFolderLoc) != 1)
            {
                return 0;
            }
            //Check if we actually have XP IPs to upload to, if none this normally means that we are in a too early stage of the LOPS configuration
            //process. It was decided that this was not cause for an error.
            if (llXPIPs.Count < 1)
            {
                Console.WriteLine("No information on XPs to upload to");
                return 0;
            }
            Uploader(ref llXPIPs, sPraxisFolderLoc);

            return 1;
        }

        /// <summary>
        /// Uploads whatever file is currently in the firmware folder; nothing is generated or
        /// copied first.
        /// </summary>
        public int UploadOnly(string sPraxisFolderLoc)
        {
            //Arrays to fill with XP #, and XP IP addresses to upload to!
            LinkedList<int> llXPNumbers = new LinkedList<int>();
            LinkedList<string> llXPIPs = new LinkedList<string>();

            Identifier(sPraxisFolderLoc, ref llXPNumbers, ref llXPIPs);
            //Check if we actually have XP IPs to upload to, if none this normally means that we are in a too early stage of the LOPS configuration
            //process. It was decided that this was not cause for an error.
            if (llXPIPs.Count < 1)
            {
                return 0;
            }

            int iDidUpload = 0;
            // Returns whatever UpLoadLPFiles reports, so any nonzero value counts as success.
            iDidUpload = Uploader(ref llXPIPs, sPraxisFolderLoc);
            if (iDidUpload == 0)
            {
                Console.WriteLine("Error: Could not successfully upload fonts to LOPS.");
                return 0;
            }
            return iDidUpload;
        }

        /// <summary>
        /// Always reports 1; an empty result shows up only as empty lists.
        /// </summary>
        private int Identifier(string sPraxisFolderLoc, ref LinkedList<int> llXPNumbers, ref LinkedList<string> llXPIPs)
        {
            fHandler.IdentifyXPs(sPraxisFolderLoc + sPraxisSubLocConfigFile, ref llXPNumbers, ref llXPIPs);
            return 1;
        }

        /// <summary>
        /// Builds the character list from the generator's built-in default set instead of the
        /// project sources, ignoring both arguments.
        /// </summary>
        private LinkedList<char> DefaultSetExtractor(string sPraxisFolderLoc, ref LinkedList<int> llXPNumbers)
        {
            LinkedList<char> llCJKCharList = new LinkedList<char>();
            foreach (ushort ucUnicode in (new TFTFontGenerator.TFTFontHandling.BaseFontContainers()).Font_Chars_Def)
            {
                llCJKCharList.AddLast((char)ucUnicode);
            }
            return llCJKCharList;
        }

        private LinkedList<char> Extractor(string sPraxisFolderLoc, ref LinkedList<int> llXPNumbers)
        {
            //Create a list and add a newline char as these are always needed to create fonts.
            LinkedList<char> llCJKList = new LinkedList<char>();
            // Line feed and carriage return are seeded before any source is read, so this list is
            // never empty at the check below.
            llCJKList.AddLast('\n');
            llCJKList.AddLast('\r');
            
            //If XPs are present, go through each port and extract a list of CTs used.
            //We use an linkedlist to remove duplicates that may already exist between XPs
            //llCJKList will have a sorted list of chars used by the XP, extracted from the XML files.
            if (llXPNumbers != null && llXPNumbers.Count > 0)
            {
                fHandler.XMLFontExtractor(sPraxisFolderLoc + sPraxisSubLocCJKTFT, ref llXPNumbers, ref llCJKList);
            }
            //Extract from the language table
            LinkedList<char> llLopLang = fHandler.LOPLanguagExtraction(sPraxisFolderLoc + sPraxisSubLocConfigFile);

            // FindAltLangTable may return null when no spreadsheet exists; LangTableExtraction
            // receives that value unchanged.
            LinkedList<char> llLangTableChars = fHandler.LangTableExtraction(FindAltLangTable(sPraxisFolderLoc));

            //Check if we couldn't generate any fonts
            if ((llLopLang == null || llLopLang.Count == 0) &&
                (llCJKList == null || llCJKList.Count == 0) &&
                (llLangTableChars == null || llLangTableChars.Count == 0))
            {
                Console.WriteLine("No alt fonts detected within Unicode range 0x3000 - 0xFFFF");
                return null;
            }

            //Sort the lists and join them together.
            //We sort both individually because it is in theory faster with small quantities of chars
            //Plus the Merge Sort functions are recursive and thus do take a good bit of memory from the stack, so its best to limit the char count
            if (llLopLang != null && llCJKList.Count < llLopLang.Count)
            {
                // JoinLists may replace the target with the source when the target is empty, which
                // is why both are passed by ref.
                JoinLists(ref llLopLang, ref llCJKList);
                JoinLists(ref llLopLang, ref llLangTableChars);
                return llLopLang;
            }
            else
            {
                JoinLists(ref llCJKList, ref llLopLang);
                JoinLists(ref llCJKList, ref llLangTableChars);
                return llCJKList;
            }
        }

        /// <summary>
        /// This function creates settings objects for the 7 different font sizes!
        /// Then generates the fonts and patches the resulting LP file.
        /// </summary>
        /// <param name="llCJKCharList"></param>
        /// <param name="sPraxisFolderLoc"></param>
        /// <returns></returns>
        private int Generator(ref LinkedList<char> llCJKCharList, string sPraxisFolderLoc)
        {
            // Reads the font name from the Config.mdb in the Setup folder, falling back to
            // "simsun" when no row or value exists.
            string sFontName = ReadTableGeneral(sPraxisFolderLoc + sPraxisSubLocCJKTFT);
            //Fonts that are NOT square almost do not need any correction, except for size 8 fonts!
            //Just because the other fonts are "mostly correct" without correction, it does not mean we shouldn't use the correction at all.
            //There is still space to decrease from the left and bottom. Why not remove the space whereever possible?
            //If we don't search for the space that can be removed, we're not doing the best we could, are we?

            //iCharHeightPixels and iCharWidthPixels refer to the size of the space each character is rendered in.
            //This means that the font itself is only part of the character itself, with spacing above and below to create the space.
            SFontGenerationInfo SFont8;
            // Cell size is in pixels and is larger than the point size to leave spacing around the
            // glyph, e.g. 8 pt is drawn in a 16 x 14 cell.
            SFont8.iCharHeightPixels = 14;
            SFont8.iCharWidthPixels = 16;
            SFont8.iFontSize = 8;
            SFont8.sFontName = sFontName;
            SFont8.sOutputDir = sPraxisFolderLoc + sPraxisSubLocCJKTFT;
            SFont8.llCharacterList = llCJKCharList;
            // Zero correction on both axes for every size, so the generator shifts no glyph.
            SFont8.CorrectFactorX = 0x0;
            SFont8.CorrectFactorY = 0x0;

            SFontGenerationInfo SFont10;
            SFont10.iCharHeightPixels = 18;
            SFont10.iCharWidthPixels = 16;
            SFont10.iFontSize = 10;
            SFont10.sFontName = sFontName;
            SFont10.sOutputDir = sPraxisFolderLoc + sPraxisSubLocCJKTFT;
            SFont10.llCharacterList = llCJKCharList;
            SFont10.CorrectFactorX = 0x0;
            SFont10.CorrectFactorY = 0x0;

            SFontGenerationInfo SFont12;
            SFont12.iCharHeightPixels = 20;
            SFont12.iCharWidthPixels = 24;
            SFont12.iFontSize = 12;
            SFont12.sFontName = sFontName;
            SFont12.sOutputDir = sPraxisFolderLoc + sPraxisSubLocCJKTFT;
            SFont12.llCharacterList = llCJKCharList;
            SFont12.CorrectFactorX = 0x0;
            SFont12.CorrectFactorY = 0x0;

            SFontGenerationInfo SFont14;
            SFont14.iCharHeightPixels = 24;
            SFont14.iCharWidthPixels = 24;
            SFont14.iFontSize = 14;
            SFont14.sFontName = sFontName;
            SFont14.sOutputDir = sPraxisFolderLoc + sPraxisSubLocCJKTFT;
            SFont14.llCharacterList = llCJKCharList;
            SFont14.CorrectFactorX = 0x0;
            SFont14.CorrectFactorY = 0x0;

            SFontGenerationInfo SFont16;
            SFont16.iCharHeightPixels = 28;
            SFont16.iCharWidthPixels = 24;
            SFont16.iFontSize = 16;
            SFont16.sFontName = sFontName;
            SFont16.sOutputDir = sPraxisFolderLoc + sPraxisSubLocCJKTFT;
            SFont16.llCharacterList = llCJKCharList;
            SFont16.CorrectFactorX = 0x0;
            SFont16.CorrectFactorY = 0x0;

            SFontGenerationInfo SFont24;
            SFont24.iCharHeightPixels = 40;
            SFont24.iCharWidthPixels = 40;
            SFont24.iFontSize = 24;
            SFont24.sFontName = sFontName;
            SFont24.sOutputDir = sPraxisFolderLoc + sPraxisSubLocCJKTFT;
            SFont24.llCharacterList = llCJKCharList;
            SFont24.CorrectFactorX = 0x0;
            SFont24.CorrectFactorY = 0x0;

            SFontGenerationInfo SFont36;
            SFont36.iCharHeightPixels = 50;
            SFont36.iCharWidthPixels = 48;
            SFont36.iFontSize = 36;
            SFont36.sFontName = sFontName;
            SFont36.sOutputDir = sPraxisFolderLoc + sPraxisSubLocCJKTFT;
            SFont36.llCharacterList = llCJKCharList;
            SFont36.CorrectFactorX = 0x0;
            SFont36.CorrectFactorY = 0x0;

            // All seven sizes share the same list instance and output folder, so each is generated
            // from the identical character set.
            Console.WriteLine("Generating Fonts");
            fHandler.FontGenerator(ref SFont8);
            fHandler.FontGenerator(ref SFont10);
            fHandler.FontGenerator(ref SFont12);
            fHandler.FontGenerator(ref SFont14);
            fHandler.FontGenerator(ref SFont16);
            fHandler.FontGenerator(ref SFont24);
            fHandler.FontGenerator(ref SFont36);

            //Start the patcher
            if (fHandler.PatchLPFile(sPraxisFolderLoc + sPraxisSubLocLPFile) != 1)
            {
                Console.WriteLine("Error: Font Files not properly generated or patcher unable to patch.");
                return 0;
            }

            return 1;
        }

        //-----------------------------------------------
        // Opens the Access database and returns a generated string from the first row in the database
        // Prerequisite: User must pass in the Database File Location String - without the Database name (Config.mdb)
        //-----------------------------------------------
        private string GetDBConString(string strPath)
        {
            string strAceClsid = "";
            // The ACE provider counts as installed only when this class key exists; its default
            // value just has to be non-empty.
            RegistryKey Key = Registry.ClassesRoot.OpenSubKey(@"Microsoft.ACE.OLEDB.12.0\CLSID");
            if (Key != null)
            {
                strAceClsid = Key.GetValue(null).ToString();
                Key.Close();
            }


            string strDbPath = "";
            // Throws if PROCESSOR_ARCHITECTURE is unset, because ToUpper is called on the result
            // without a null check.
            string strProcArchitecture = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToUpper();
            bool is64BitResult = false;
            // A SysWow64 folder is taken to mean 64-bit Windows, which needs ACE because Jet 4.0
            // has no 64-bit provider.
            if (Directory.Exists("C:\\Windows\\SysWow64"))
                is64BitResult = true;

            if (strProcArchitecture == "X86" && !is64BitResult)
                strDbPath = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + strPath + "Config.mdb;Persist Security Info=True";

            // The non-short-circuit & still gives the plain AND result here, since both operands
            // are bool.
            if (strAceClsid != "" & is64BitResult)
                strDbPath = "Provider =Microsoft.ACE.OLEDB.12.0;Data Source=" + strPath + "Config.mdb;Persist Security Info=True";

            if (strDbPath == "")
                strDbPath = "Provider=Microsoft.Jet.OLEDB.4.0;Mode=Share Deny None;" + "Data Source=" + strPath + "Config.mdb;";

            return strDbPath;
        }

        private string ReadTableGeneral(string strPath)
        {
            string sFontName = null;
            //Create connection
            using (OleDbConnection connection = new OleDbConnection(GetDBConString(strPath)))
            {
                //Open access connection
                connection.Open();
                //Create a SELECT SQL statement to fill a datatable
                OleDbDataReader oleDbDataReader = null;
                // Rows are ordered by RevisionNumber ascending and only the first is read, so the
                // lowest revision supplies the name.
                OleDbCommand oleCmd = new OleDbCommand("SELECT AltFontName from [General] Order by RevisionNumber ASC", connection);

                oleDbDataReader = oleCmd.ExecuteReader();
                if (oleDbDataReader.Read())
                {
                    // A DBNull value or a non-string column yields null through the as cast and so
                    // falls back to "simsun".
                    sFontName = oleDbDataReader.GetValue(oleDbDataReader.GetOrdinal("AltFontName")) as string;
                }
                //Closing access connection
                connection.Close();
            }
            if (sFontName == null)
            {
                sFontName = "simsun";
            }
            return sFontName;
        }

        //================================================================================================================================
        // Function will read the AltFontName from the general table
        // INPUT: PraxisLocation string: Praxis installation folder
        // RETURN: returns the first AltFontName found, or "simsun" if none
        //================================================================================================================================
        private string GetFontFamily(string sPraxisFolderLoc)
        {
            //************
            //DATABASE CONNECTION BEGIN
            //************
            DataSet ds = new DataSet();  //Holds a dataset containing the ALtFontName in the General Table
            OleDbConnection conn;

            //string for connecting to the Config.mdb file
            string connectionString = "Provider=Microsoft.Jet.OLEDB.4.0;"
                + "Data Source=" + sPraxisFolderLoc + sPraxisSubLocConfigFile;
            //create a database connection
            try
            {
                conn = new OleDbConnection(connectionString);
                conn.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: Failed to create a database connection. \n{0}", ex.Message);
                return "simsun";
            }
            try
            {
                //fill dataset only with AltFontName of General Table
                OleDbDataAdapter da = new OleDbDataAdapter();
                OleDbCommand cmd = new OleDbCommand("SELECT [AltFontName] FROM [General]", conn);
                da.SelectCommand = cmd;
                da.Fill(ds, "General");
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: Failed to get AltFontName from General Table. \n{0}", ex.Message);
                return "simsun";
            }
            finally
            {
                //close database connection
                conn.Close();
            }
            //*****************
            //DATABASE CONNECTION END
            //*****************
            foreach (DataRow ltRow in ds.Tables[0].Rows)
            {
                // Null rows are skipped, so the first non-null AltFontName in table order wins.
                if (!System.DBNull.Value.Equals(ltRow[0]))
                {
                    return (string)ltRow[0];
                }
            }
            return "simsun";
        }

        /// <summary>
        /// This method is used to combine the two character lists together
        /// The function sorts both lists after determining the readability of the list.
        /// This is because the sort function is a recursive merge sort that has a lot more overhead than a foreach loop.
        /// The recursive function performs better with short lists, plus there is limited memory space and the recursion would take up all of the Stackspace.
        /// </summary>
        /// <param name="llListOne">This is the first lost. It is exclusive because there is a check to make sure this is the longer list.</param>
        /// <param name="llListTwo">This is the second list. This is the list that is looped around and added to the first list.</param>
        /// <returns>This function returns 1 upon success.</returns>
        private int JoinLists(ref LinkedList<char> llListOne, ref LinkedList<char> llListTwo)
        {
            //Check if either list is empty!
            if (llListOne == null || llListOne.Count < 1)
            {
                // When the target is empty it becomes the second list as given, unsorted and
                // without the 0x3000 range filter.
                llListOne = llListTwo;
                return 1;
            }
            if (llListTwo == null || llListTwo.Count < 1)
            {
                return 1;
            }

            //Convert the linkedlist to an array to make the check for duplicates quicker
            char[] ucArrayListOne = ToArray(ref llListOne);

            foreach (char ucCJKChar in llListTwo)
            {
                //If the item is a CJK character and it's not already in the list, Add it to the list
                if (ucCJKChar >= 0x3000 && ucCJKChar <= 0xFFFF && Array.BinarySearch(ucArrayListOne, ucCJKChar) < 0)
                {
                    llListOne.AddLast(ucCJKChar);
                    // Sorting and re-copying after every addition keeps the binary search valid,
                    // at the cost of a full sort per new character.
                    LinkedListMergeSort(ref llListOne);
                    ucArrayListOne = ToArray(ref llListOne);
                }
            }
            return 1;
        }

        /// <summary>
        /// Overview:
        /// This is a simple implementation of a recursive Merge Sort algorithm that is used on a LinkedList instead of the traditional array.
        /// While it is technically slower than the built in Sort method due to recursive overhead. as the amount of characters increases the
        /// Merge Sort's equal time complexity handles better than MS implemented quick sort's. Also, since we can be sure that the amount of
        /// data to sort is < 2GB, we can avoid any memory inefficnieces with the pointer representation inherently used in the built in Sort method.
        /// Plus the sort function used here takes advantage of the LinkedList Function of "AddLast" to assist with sorting. AddLast does not count
        /// as a insertion in this algorithm, and so we take advantage of it wherever possible
        /// Instead of doing two passes, like the Sort function does, this merge function splits the array in half first, and then allocates at most
        /// 2 nodes PER INSERTION function call, instead of the 1 node per insertion the other one does. 
        /// </summary>
        /// <param name="llListToSort">The LinkedList of chars to sort. This list will always be sorted after the call, no matter the original unsorted state</param>
        /// <returns>This function always returns 1. </returns>
        private int LinkedListMergeSort(ref LinkedList<char> llListToSort)
        {
            //There is nothing to do, the list is empty or has a single item so it is sorted by definition.
            //Return success!
            if (llListToSort.Count <= 1)
            {
                return 1;
            }
            /////////////////////////////////////////////////////
            //SPLIT
            /////////////////////////////////////////////////////
            //Split lists in two halfs, if there are uneven items, the first half will have 1 item less.
            LinkedList<char> llSplitOne = new LinkedList<char>();
            LinkedList<char> llSplitTwo = new LinkedList<char>();
            LinkedListNode<char> lnNodes = llListToSort.First;
            int iCnt = 0;
            //Do some weird math to split the list in two.
            for (iCnt = 0; iCnt < llListToSort.Count / 2; iCnt++)
            {
                llSplitOne.AddLast(lnNodes.Value);
                lnNodes = lnNodes.Next;
            }
            for (; iCnt < llListToSort.Count; iCnt++)
            {
                llSplitTwo.AddLast(lnNodes.Value);
                //This IF check is needed for when we add the last item to the second list.
                //Some of the lists are arrays of a single item, in these cases we do not get the next item, otherwise we would get a NULL object.
                if (!lnNodes.Equals(llListToSort.Last))
                {
                    lnNodes = lnNodes.Next;
                }
            }
            /////////////////////////////////////////////////////
            //JOIN
            /////////////////////////////////////////////////////
            //Create recursive calls to complete sorting
            LinkedListMergeSort(ref llSplitOne);
            LinkedListMergeSort(ref llSplitTwo);
            //The nodes need to be reinitialized!
            LinkedListNode<char> s1node = llSplitOne.First;
            LinkedListNode<char> s2node = llSplitTwo.First;
            //New list, clear list that we'll merge
            llListToSort.Clear();
            int iTotalItems = (llSplitOne.Count + llSplitTwo.Count);
            for (int iSortingCnt = 0; iSortingCnt < iTotalItems; iSortingCnt++)
            {
                //Special cases to handle when the list's count != 0, but there's no more to sort. If this happens we JOIN the remaining items.
                if (llSplitTwo.Count == 0)
                {
                    llListToSort.AddLast(s1node.Value);
                    llSplitOne.Remove(llSplitOne.First);
                    //Check if this is the last char to sort!
                    //Just because both count != 0 does not mean there's an item to sort.
                    s1node = llSplitOne.First;
                    continue;
                }
                if (llSplitOne.Count == 0)
                {
                    llListToSort.AddLast(s2node.Value);
                    llSplitTwo.Remove(llSplitTwo.First);
                    //Check if this is the last char to sort!
                    //Just because both count != 0 does not mean there's an item to sort.
                    s2node = llSplitTwo.First;
                    continue;
                }
                // Equal values go to the second half's branch, so duplicates are kept, not
                // dropped.
                if (s1node.Value < s2node.Value)
                {
                    llListToSort.AddLast(s1node.Value);
                    llSplitOne.Remove(llSplitOne.First);
                    s1node = llSplitOne.First;
                }
                else
                {
                    llListToSort.AddLast(s2node.Value);
                    llSplitTwo.Remove(llSplitTwo.First);
                    s2node = llSplitTwo.First;
                }
            }
            return 1;
        }
        /// <summary>
        /// This function is used to move files from subfolders back up to their appropriate spots
        /// Since in this plugin the only files we have that get moved are the lp-tft-cjk.bin we only have to move and backup that.
        /// </summary>
        /// <param name="sPraxisFolderLoc"></param>
        /// <returns></returns>
        private int MoveFiles(string sPraxisFolderLoc)
        {
            // Nothing happens and 1 is returned when no generated pack exists.
            if (File.Exists(sPraxisFolderLoc + sPraxisSubLocLPFile))
            {
                //First we check if we can backup the LP file in use in the Firmware
                //We can only do this if we don't have a backup already. Since in PRISM we can invoke the plugin multiple times
                //This keeps us from overwriting the original backup, unless the backup is removed
                if (File.Exists(sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc) &&
                    !File.Exists(sPraxisFolderLoc + @"\Firmware\_lp-tft-cjk.bin"))
                {
                    try
                    {
                        File.Move(sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc, sPraxisFolderLoc + @"\Firmware\_lp-tft-cjk.bin");
                    }
                    catch
                    {
                        Console.WriteLine("Error: Could not backup LP file in Firmware folder.");
                        Console.WriteLine("LP file can still be found in " + sPraxisFolderLoc + sPraxisSubLocLPFile);
                        return 0;
                    }
                }
                //delete the old LP file and then move the new one into the firmware folder.
                //The file transfer will be done in another function.
                try
                {
                    // File.Copy without overwrite fails if the target exists, so the old firmware
                    // copy has to be deleted first.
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
        /// Convert a char based LinkedList into an Array
        /// </summary>
        /// <param name="llListToConvert">The linkedlist of chars to convert</param>
        /// <returns>This function returns a char type array</returns>
        private char[] ToArray(ref LinkedList<char> llListToConvert)
        {
            char[] ucConvertedArray;
            int iListCount;

            try
            {
                // Reading Count on a null list throws, and this catch turns that case into an
                // empty array.
                iListCount = llListToConvert.Count;
                ucConvertedArray = new char[iListCount];
            }
            catch
            {
                //This catch only happens if the llListToConvert is null
                ucConvertedArray = new char[0];
                return ucConvertedArray;
            }

            LinkedListNode<char> llNode = llListToConvert.First;
            //Loop until we've read the amount of nodes that was in the list at the beginning of the function.
            for (int iCurrNode = 0; iCurrNode < iListCount; iCurrNode++)
            {
                ucConvertedArray[iCurrNode] = llNode.Value;
                llNode = llNode.Next;
            }
            return ucConvertedArray;
        }

        private string FindAltLangTable(string setupLocation)
        {
          string TFTFolder = setupLocation + "\\Setup\\TFT";
          if(!Directory.Exists(TFTFolder))
          {
            return null;
          }

          // The pattern also matches .xlsx and .xlsm; only an exact ".xls" extension is accepted
          // below.
          string[] AltLanguages = Directory.GetFiles(TFTFolder, sPraxisSubLocLangTable + ".xl*");
          if(AltLanguages == null || AltLanguages.Length == 0)
	  {
		return null;
	  }
	  //iterate backwards and take the last .xls file found
	  for(int i = AltLanguages.Length - 1; i >= 0; --i)
	  {
	     //make sure it's an excel file
	     if(Path.GetExtension(AltLanguages[i]).Equals(".xls"))
             {      
		return AltLanguages[i];
	     }
	  }
	  return null;
        }

        /// <summary>
        /// This Function calls the Firmware uploader class and triggers the uploading of the LP file from the firmware
        /// folder to all XPs
        /// Prerequisite: User must call the IdentifyXPs function before this
        /// </summary>
        /// <returns>Return 1 on Success and 0 on Failure</returns>
        private int Uploader(ref LinkedList<string> llXPIPs, string sPraxisFolderLoc)
        {
            // Sends the file from the firmware folder, so MoveFiles has to run first for a fresh
            // pack to be uploaded.
            return fHandler.UpLoadLPFiles(ref llXPIPs, sPraxisFolderLoc + sPraxisSubLocFirmwareLPLoc);
        }

        //Praxis File paths - Done as private variables since they are needed to be read in many functions
        private string sPraxisSubLocCJKTFT = @"\Setup\";
        private string sPraxisSubLocConfigFile = @"\Setup\Config.mdb";
	private string sPraxisSubLocLangTable = "AltLanguage";
        /// <summary>
        /// Passed to IsDuplicateList as the location of the list of characters already generated.
        /// </summary>
        private string sPraxisSubLocExistingList = @"\Setup\CJKTFT\Debug\";
        private string sPraxisSubLocLPFile = @"\Setup\CJKTFT\Generated\lp-tft-cjk.bin";
        private string sPraxisSubLocFirmwareLPLoc = @"\Firmware\lp-tft-cjk.bin";


        //Font Generator Handling
        private TFTFontHandler fHandler = new TFTFontHandler();
    }
}
