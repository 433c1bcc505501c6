/*
 * Builds an ascending, duplicate-free list of the characters from U+3000 (12288) upward that
 * appear in configuration texts, read either from a database file through the Jet or ACE OLE DB
 * provider or from an .xls language sheet. DBTFTFontExtraction picks a provider from the OS
 * architecture and the registry, fills one DataTable per entry of a fixed table/column catalog,
 * then sends each table's non-null string cells through a holding list into a filter.
 * LangTableExtraction does the same with the first two columns of the first worksheet, loaded with
 * ExcelLibrary, skipping the header row. Both filters keep a sorted array snapshot of the result
 * list, because Array.BinarySearch is what rejects duplicates. So every insertion is followed by a
 * full merge sort and a fresh snapshot.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using ExcelLibrary.SpreadSheet;
using Microsoft.Win32;
using System.Text.RegularExpressions;

/********************************************************************
 * Class: DBTFTFontExtraction
 * 
 *  Role:   The role of this class is to extract all the necessary text 
 *          which needs to be shown on the GUI of the Praxis
 * 
 *  Functions:                          General Description:
 *  * fnLOPLanguageExtraction           Calls all the functions of the plugin to start the extraction
 *  * ReadFromDatabase                  Extracts text from the database
 *  * fnCheckColumnAndPopulateList      Gets the texts from the database and populates a linked list
 *  * fnParseAndCleanList               Gets the linked list and keeps only the characters with values of 12288 and above (CJK characters), sorted and without duplicates
 *********************************************************************/
namespace TFTFontGenerator.TFTFontHandling
{
    /// <summary>
    /// Each public call builds its own DataSet and lists, so the only state an instance holds is
    /// the static table/column catalog.
    /// </summary>
    class DBTFTFontExtraction
    {
        /// <summary>
        /// Pairs a table name with the columns selected from it; both are wrapped in square
        /// brackets when the SQL is built, so names with spaces such as "Diagnostic Messages" work.
        /// </summary>
        private struct PraxisDataTable
        {
            /// <summary>
            /// Source table name; it is also the name of the DataTable that Fill creates in the
            /// DataSet.
            /// </summary>
            public string name;
            /// <summary>
            /// Column names to select; only the ones that load as string columns are scanned later.
            /// </summary>
            public string[] columns;
        }

        /// <summary>
        /// This instance field initializer can read the static fields declared below because static
        /// initializers run before any instance is constructed; the array order only sets the query
        /// order, since the result is sorted anyway.
        /// </summary>
        private PraxisDataTable[] pdtTableCollection = {pdtAFAS_ZoneTexts, pdtAlarmType, pdtChannels, pdtClustering, pdtDiagnosticMessages,
                                                        pdtDiagnosticTexts, pdtDisplayConversion, pdtEASGeneral, pdtEngUnits, pdtGeneral,
                                                        pdtGroupsGeneral, pdtLanguage, pdtLCD_GeneralMenu, pdtLCD_PL_Groups, pdtLCD_PL_MainMenu,
                                                        pdtLCD_PL_StringList, pdtLCD_PL_SubMenu, pdtMimics, pdtPickTempCtrl, pdtPickTempDlg,
                                                        pdtStatusTexts, pdtTreeview };

        // Table and Column names as used in the Praxis configuration WLB files
        private static PraxisDataTable pdtAFAS_ZoneTexts      = new PraxisDataTable(){ name = "AFAS_ZoneTexts"     , columns = new []{    "Description", "Description_Alt"}};
        private static PraxisDataTable pdtAlarmType           = new PraxisDataTable(){ name = "AlarmType"          , columns = new []{    "Description", "Description_alt"}};
        private static PraxisDataTable pdtChannels            = new PraxisDataTable(){ name = "Channels"           , columns = new []{    "Description", "Description_Alt", "EngUnits", "EngUnits_Alt"}};
        private static PraxisDataTable pdtClustering          = new PraxisDataTable(){ name = "Clustering"         , columns = new []{    "Description", "Description_alt"}};
        /// <summary>
        /// The space in this name is why the table name is bracketed in the SELECT.
        /// </summary>
        private static PraxisDataTable pdtDiagnosticMessages  = new PraxisDataTable(){ name = "Diagnostic Messages" , columns = new []{    "Messages", "Messages_alt"}};
        private static PraxisDataTable pdtDiagnosticTexts     = new PraxisDataTable(){ name = "Diagnostic Texts"   , columns = new []{    "Name_Desc", "Name_Des_alt"}};
        private static PraxisDataTable pdtDisplayConversion   = new PraxisDataTable(){ name = "DisplayConversion"  , columns = new []{    "Unit2_Alt"}};
        private static PraxisDataTable pdtEASGeneral          = new PraxisDataTable(){ name = "EASGeneral"         , columns = new []{    "DescriptionGEA", "DescriptionGEA_alt", "TagNameDM", "DescriptionDM", "DescriptionDM_alt"}};
        private static PraxisDataTable pdtEngUnits            = new PraxisDataTable(){ name = "EngUnits"           , columns = new []{    "EngUnits", "EngUnits_Alt"}};
        private static PraxisDataTable pdtGeneral             = new PraxisDataTable(){ name = "General"            , columns = new []{    "JobMessage", "JobMessage_alt"}};
        private static PraxisDataTable pdtGroupsGeneral       = new PraxisDataTable(){ name = "GroupsGeneral"      , columns = new []{    "Description", "Description_alt"}};
        private static PraxisDataTable pdtLanguage            = new PraxisDataTable(){ name = "Language"           , columns = new []{    "Language", "Language_alt"}};
        private static PraxisDataTable pdtLCD_GeneralMenu     = new PraxisDataTable(){ name = "LCD_GeneralMenu"    , columns = new []{    "Description"}};
        private static PraxisDataTable pdtLCD_PL_Groups       = new PraxisDataTable(){ name = "LCD_PL_Groups"      , columns = new []{    "Description", "Description_Alt"}};
        private static PraxisDataTable pdtLCD_PL_MainMenu     = new PraxisDataTable(){ name = "LCD_PL_MainMenu"    , columns = new []{    "Description", "Description_Alt"}};
        private static PraxisDataTable pdtLCD_PL_StringList   = new PraxisDataTable(){ name = "LCD_PL_StringList"  , columns = new []{    "Description", "Description_Alt"}};
        private static PraxisDataTable pdtLCD_PL_SubMenu      = new PraxisDataTable(){ name = "LCD_PL_SubMenu"     , columns = new []{    "Description", "Description_Alt"}};
        private static PraxisDataTable pdtMimics              = new PraxisDataTable(){ name = "Mimics"             , columns = new []{    "Title", "Title_Alt"}};
        private static PraxisDataTable pdtPickTempCtrl        = new PraxisDataTable(){ name = "PickTempCtrl"       , columns = new []{    "InfoText", "InfoText_Alt", "VarName"}};
        private static PraxisDataTable pdtPickTempDlg         = new PraxisDataTable(){ name = "PickTempDlg"        , columns = new []{    "Name", "Title", "Title_Alt"}};
        /// <summary>
        /// Each status has a default and an _Alt column, giving eight columns for this table.
        /// </summary>
        private static PraxisDataTable pdtStatusTexts         = new PraxisDataTable(){ name = "StatusTexts"        , columns = new []{    "Default", "Default_Alt", "Fail", "Fail_Alt", "LowStatus", "LowStatus_Alt", "HighStatus", "HighStatus_Alt" }};
        private static PraxisDataTable pdtTreeview            = new PraxisDataTable(){ name = "TreeView"           , columns = new []{    "Name_Desc", "Name_Desc_Alt"}};

        /// <summary>
        /// When the connection cannot be opened, ReadFromDatabase returns an empty DataSet, so this
        /// returns an empty list rather than null.
        /// </summary>
        internal LinkedList<char> fnLOPLanguageExtraction(string sPraxisConfigLoc)
        {
            DataSet dsConfigData = ReadFromDatabase(sPraxisConfigLoc);

            return fnPopulateListFromDataBase(ref dsConfigData);
        }

        /// <summary>
        /// Returns every table that loaded; a table that cannot be read is logged and left out, and
        /// on a connection error the DataSet is empty.
        /// </summary>
        private DataSet ReadFromDatabase(string sPraxisConfigLoc)
        {
            // Stays empty when the ACE key is missing; that emptiness is what the 64-bit test
            // below checks.
            string aceClsid = "";

            #region Connection String Logic

            // The ACE 12.0 provider is detected only by its CLSID registry key; if the key is
            // absent, aceClsid stays empty and the 64-bit branch below is skipped.
            RegistryKey aceKey = Registry.ClassesRoot.OpenSubKey(@"Microsoft.ACE.OLEDB.12.0\CLSID");
            if (aceKey != null)
            {
                // GetValue(null) reads the key's default (unnamed) value, which holds the
                // provider's CLSID.
                aceClsid = aceKey.GetValue(null).ToString();
                aceKey.Close();
            }

            string cnString = "";
            // A 32-bit process on 64-bit Windows also reports "X86" here, so this value alone
            // cannot identify the OS; the SysWow64 check below does that.
            string machineArch = Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToUpper();
            bool runningOn64BitOS = false;
            // The SysWow64 folder is present on 64-bit Windows, so its existence is used as the OS
            // test.
            if (Directory.Exists("C:\\Windows\\SysWow64"))
            {
                // A 64bit OS is installed
                runningOn64BitOS = true;
            }
            // Example: PROCESSOR_ARCHITECTURE "X86" with no SysWow64 folder selects Jet 4.0 with
            // Persist Security Info.
            if (machineArch == "X86" && runningOn64BitOS == false)
            {
                // 32-bit
                cnString = @"Provider=Microsoft.Jet.OLEDB.4.0;" + @"Data Source="+sPraxisConfigLoc+";Persist Security Info=True";
            }
            // Example: "AMD64" (or "X86") on a machine with SysWow64 and a registered ACE CLSID
            // selects ACE 12.0. runningOn64BitOS makes this branch and the one above mutually
            // exclusive, so at most one assigns.
            if (aceClsid != "" & (runningOn64BitOS == true))
            {
                // 64-bit
                cnString = @"Provider =Microsoft.ACE.OLEDB.12.0;" + @"Data Source="+sPraxisConfigLoc+";Persist Security Info=True";
            }
            // Reached for a 64-bit OS without ACE registered, or for an architecture string other
            // than X86 on 32-bit Windows; Jet 4.0 is tried with shared access.
            if (cnString == "")
            {
                // If it's an unknown architecture then just try to open the Microsoft.Jet.OLEDB.4.0 version
                cnString = @"Provider=Microsoft.Jet.OLEDB.4.0;Mode=Share Deny None;" + @"Data Source="+sPraxisConfigLoc+";";
            }


            #endregion

            // Created before the connection attempt so that every return path, including the early
            // one, hands back a DataSet.
            DataSet dsConfigData = new DataSet();

            // Declared outside the try so the later finally block can close it.
            OleDbConnection cnPraxisConfigFile = null;
            try
            {
                cnPraxisConfigFile = new OleDbConnection(cnString);
                cnPraxisConfigFile.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: Failed to create a database connection. \n{0}", ex.Message);
                return dsConfigData;
            }
            try
            {
                OleDbCommand cmd;
                // One adapter serves every table; only its SelectCommand changes on each pass.
                OleDbDataAdapter da = new OleDbDataAdapter();
                string[] columnQuerry;
                string completeColumnQuerry;

                // A missing table or column is logged and skipped, so the tables listed after it
                // are still read.
                for(int iTableIndex = 0; iTableIndex < pdtTableCollection.Length; iTableIndex++)
                {
                    columnQuerry = pdtTableCollection[iTableIndex].columns;
                    completeColumnQuerry = "";
                    for(int i = 0; i < columnQuerry.Length; i++)
                    {
                        if (i == 0)
                        {
                            completeColumnQuerry = string.Format("[{0}]", columnQuerry[i]);
                        }
                        completeColumnQuerry += ", " + string.Format("[{0}]", columnQuerry[i]);
                    }
                    // Example: for the catalog entry Mimics, the statement ends with FROM
                    // [Mimics]; every command uses the single connection opened above.
                    cmd = new OleDbCommand(string.Format("SELECT {0} FROM [{1}]", completeColumnQuerry, pdtTableCollection[iTableIndex].name), cnPraxisConfigFile);

                    da.SelectCommand = cmd;

                    try
                    {
                        // Fill adds, or appends to, a DataTable named after the source table, so
                        // after the loop dsConfigData holds one table per readable source table.
                        da.Fill(dsConfigData, pdtTableCollection[iTableIndex].name);
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Error: Failed to read table {0} from the DataBase.\n{1}", pdtTableCollection[iTableIndex].name, ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures outside the per-table Fill; whatever tables were filled before
                // the error are still returned.
                Console.WriteLine("Error: Failed to retrieve the required data from the DataBase.\n{0}", ex.Message);
                return dsConfigData;
            }
            finally
            {
                // Runs after the normal loop end and after the outer catch returns, so the
                // connection is closed on both paths.
                cnPraxisConfigFile.Close();
            }
            return dsConfigData;
        }

        /// <summary>
        /// Each table's strings are staged in holdingList, filtered into globalList, and then
        /// cleared, so no table's text is scanned twice while globalList collects results across
        /// all tables.
        /// </summary>
        private LinkedList<char> fnPopulateListFromDataBase(ref DataSet dsConfigData)
        {
            LinkedList<char> globalList = new LinkedList<char>();
            LinkedList<string> holdingList = new LinkedList<string>();
            for(int i = 0; i < dsConfigData.Tables.Count; i++)
            {
                DataTable currentTable = dsConfigData.Tables[i];

                fnCheckColumnAndPopulateList(ref currentTable, ref holdingList);

                fnParseAndCleanList(ref holdingList, ref globalList);

                holdingList.Clear();
            }

            // Orders the result ascending by UTF-16 value; with no tables the list is empty and
            // the sort returns at once.
            fnLinkedListMergeSort(ref globalList);

            return globalList;
        }

        /// <summary>
        /// Only string-typed columns are read; numeric or date columns that come back from a SELECT
        /// are skipped. Returns 1 once the scan completes.
        /// </summary>
        private int fnCheckColumnAndPopulateList(ref DataTable dcCurrentTable, ref LinkedList<string> llHoldingList)
        {
            DataRowCollection dcRows;
            DataColumnCollection dcColumns;

            try
            {
                dcRows = dcCurrentTable.Rows;
                dcColumns = dcCurrentTable.Columns;
            }
            catch
            {
                Console.Write("Data Table does not contain information!");
                return 0;
            }


            for (int i = 0; i < dcColumns.Count; i++)
            {
                if (dcColumns[i].DataType.Equals(typeof(string)))
                {
                    for (int j = 0; j < dcRows.Count; j++)
                    {
                        // The DBNull test must come before the cast, because a null cell holds
                        // DBNull.Value, not a string; the cast to string is valid because the
                        // column's DataType was checked to be string.
                        if (!DBNull.Value.Equals(dcRows[j][i]))
                        {
                            // AddFirst reverses the row order, which has no effect because the
                            // filter sorts and removes duplicates.
                            llHoldingList.AddFirst((string)dcRows[j][i]);
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Keeps the invariant that llParsedList is sorted and duplicate-free, and that charList is
        /// an array copy of it in the same order. Array.BinarySearch needs that sorted array to
        /// report whether a character is already present.
        /// </summary>
        private int fnParseAndCleanList(ref LinkedList<string> llOriginList, ref LinkedList<char> llParsedList)
        {
            string sCurrentString;
            
            LinkedListNode<string> llCurrentStringNode;
            try
            {
                llCurrentStringNode = llOriginList.First;
            }
            catch
            {
                Console.Write("List is Empty!");
                return 0;
            }

            char[] charList;
            // Builds the initial snapshot from what earlier tables already contributed, so
            // characters seen in a previous table are not added again.
            if(llParsedList.Count != 0)
            {
                charList = ToArray(ref llParsedList);
            } else {
                charList = new char[0];
            }


            char charToWrite;
            // Walks by count and advances the node by hand at the end of each pass; with an empty
            // list the loop body never runs.
            for(int i = 0; i < llOriginList.Count; i++)
            {
                sCurrentString = llCurrentStringNode.Value;
                for(int j = 0; j < sCurrentString.Length; j++)
                {
                    // Example: '中' (0x4E2D = 20013) passes the range test and is added if absent,
                    // while 'A' (65) and the ideographic space's neighbours below 12288 are
                    // skipped.
                    charToWrite = sCurrentString[j];
                    //if current char is space no point in adding to list. As its no point testing chars. So only check if its not a space or non-presentable charchter
                    if (charToWrite >= 12288 && charToWrite <= 65535 && Array.BinarySearch(charList, charToWrite) < 0)
                    {
                        // After the insertion the list is re-sorted and the snapshot rebuilt, so
                        // the next BinarySearch in this same string already sees the new
                        // character. For example, the second '中' in "中中" is rejected.
                        llParsedList.AddFirst(charToWrite);
                        
                        fnLinkedListMergeSort(ref llParsedList);
                        charList = ToArray(ref llParsedList);
                    }
                }
                llCurrentStringNode = llCurrentStringNode.Next;
            }
            
            return 1;
        }

        //MergeSort the LinkedList
        private int fnLinkedListMergeSort(ref LinkedList<char> llListToSort)
        {
            //It is not possible to sort a 1 element list or list with no elements so we return in the list is that small
            if (llListToSort.Count <= 1) { return 1; }
            
            // Example: [5,3,9] has Count 3, so the first half takes 3/2 = 1 value [5] and the
            // second half takes [3,9]. After the recursive sorts, the merge emits 3, 5, 9.
            LinkedList<char>  llTempList1 = new LinkedList<char>();
            LinkedList<char>  llTempList2 = new LinkedList<char>();
            
            LinkedListNode<char>  llCurrentNode;
            int llCount = 0;
            
            llCurrentNode = llListToSort.First;
            // Integer division puts the smaller half first when the count is odd.
            for(; llCount < llListToSort.Count / 2 ; llCount++)
            {
                llTempList1.AddLast(llCurrentNode.Value);
                llCurrentNode = llCurrentNode.Next;
            }
            for (; llCount < llListToSort.Count ; llCount++)
            {
                llTempList2.AddLast(llCurrentNode.Value);
                // Keeps llCurrentNode on the last node instead of moving it to null once the final
                // value has been copied.
                if (!llCurrentNode.Equals(llListToSort.Last))
                {
                    llCurrentNode = llCurrentNode.Next;
                }
            }

            // The halves are sorted recursively; lists of one element return at once, which ends
            // the recursion.
            fnLinkedListMergeSort(ref llTempList1); 
            fnLinkedListMergeSort(ref llTempList2);

            LinkedListNode<char>  node1 = llTempList1.First;
            LinkedListNode<char>  node2 = llTempList2.First;
            // The values are already copied into the temporary lists, so clearing the original
            // here loses nothing before the merge refills it.
            llListToSort.Clear();
            // Each pass moves exactly one value, so the loop runs once per original element. When
            // both heads are equal, the else branch takes the value from the second list.
            for (int i = llTempList1.Count + llTempList2.Count, j = 0; j < i; j++)
            {
                if (llTempList2.Count == 0)
                {
                    llListToSort.AddLast(node1.Value);
                    llTempList1.Remove(llTempList1.First);
                    node1 = llTempList1.First;
                }
                else if (llTempList1.Count == 0)
                {
                    llListToSort.AddLast(node2.Value);
                    llTempList2.Remove(llTempList2.First);
                    node2 = llTempList2.First;
                }
                else if (node1.Value < node2.Value)
                {
                    // Heads are consumed by removing the first node and re-reading First, so node1
                    // or node2 becomes null only when its list is empty, which the count checks
                    // above guard against.
                    llListToSort.AddLast(node1.Value);
                    llTempList1.Remove(llTempList1.First);
                    node1 = llTempList1.First;
                }
                else
                {
                    llListToSort.AddLast(node2.Value);
                    llTempList2.Remove(llTempList2.First);
                    node2 = llTempList2.First;
                }

            }

            return 1;
        }

        /// <summary>
        /// Copies in list order, so a sorted list yields the sorted array that BinarySearch
        /// requires.
        /// </summary>
        private char[] ToArray(ref LinkedList<char> llListToConvert)
        {
            char[] chList;
            int iCount;

            try
            {
                iCount = llListToConvert.Count;
                chList = new char[iCount];  //If i < count the list needs resizing (slow)
            }
            catch
            {
                chList = new char[0];
                return chList;
            }

            LinkedListNode<char> chNode = llListToConvert.First;
            for (int i = 0; i < iCount; i++)
            {
                chList[i] = chNode.Value;
                chNode = chNode.Next;
            }
            return chList;
        }

        /// <summary>
        /// Returns 0 only for a null list; an empty list receives the character as its single node.
        /// </summary>
        private int LLAddInOrder(ref LinkedList<char> llListToAdd, char cCharToAdd)
        {
            if (llListToAdd == null)
            {
                return 0;
            }
            if (llListToAdd.Count == 0)
            {
                llListToAdd.AddFirst(cCharToAdd);
                return 1;
            }

            LinkedListNode<char> lnCurrentChar = llListToAdd.First;
            for (int i = 0; i < llListToAdd.Count; i++)
            {
                if (lnCurrentChar.Value < cCharToAdd)
                {
                    llListToAdd.AddBefore(lnCurrentChar, cCharToAdd);
                    return 1;
                }
            }
            llListToAdd.AddLast(cCharToAdd);
            return 1;
        }

    }



    //The Following Class reads the XLS laguage files from the Language folder of the CJK Installer Auto Generator. This function may be used if the Database is not processable.
    public class LangTableExtraction
    {

        /// <summary>
        /// The result is null when the file exists but cannot be loaded, and an empty list when the
        /// file is missing, so callers have to handle both.
        /// </summary>
        public LinkedList<char> FontExtraction(string fileLocation)
        {
            return ReadWithLibrary(fileLocation);

        }

        /// <summary>
        /// Reads only cells in columns 0 and 1 of the first worksheet, below the first row, and
        /// filters their text the same way as the database path.
        /// </summary>
        private static LinkedList<char> ReadWithLibrary(string fileLocation)
        {
            Workbook masterWorkbook;
            Worksheet masterWorksheet;
            LinkedList<string> holdingList = new LinkedList<string>();
            LinkedList<char> globalList = new LinkedList<char>();

            if (File.Exists(fileLocation))
            {
                try
                {
                    masterWorkbook = Workbook.Load(fileLocation);
                }
                catch
                {
                    Console.WriteLine("AltLanguage file: {0}, can't be loaded.", fileLocation);
                    return null;
                }
                // Only the first sheet is read.
                masterWorksheet = masterWorkbook.Worksheets[0];
                // Requires at least two rows, because the first row is treated as a header and not
                // read.
                if (masterWorksheet.Cells.FirstRowIndex < masterWorksheet.Cells.LastRowIndex)
                {
                    // The upper bound is inclusive, so the last used row is read too.
                    for (int i = masterWorksheet.Cells.FirstRowIndex + 1; i <= masterWorksheet.Cells.LastRowIndex; i++)
                    {
                        string tempString;
                        tempString = masterWorksheet.Cells[i, 0].ToString();
                        // Converts "\r\n", a lone "\r" and a lone "\n" all to "\r\n"; "\r\n?" is
                        // tried first, so an existing "\r\n" is matched whole and is not doubled.
                        tempString = Regex.Replace(tempString, @"\r\n?|\n", "\r\n");
                        holdingList.AddLast(tempString);

                        // Column 1 is read in the same way as column 0, so both texts of a row
                        // reach the filter.
                        tempString = masterWorksheet.Cells[i, 1].ToString();
                        tempString = Regex.Replace(tempString, @"\r\n?|\n", "\r\n");
                        holdingList.AddLast(tempString);
                    }

                }

                // Filters all collected strings at once into globalList, which ends up sorted
                // because of the sort after each insertion.
                ParseAndCleanList(holdingList, globalList);
            }
            else
            {
                // No file is written here; an empty list is returned.
                Console.WriteLine("AltLanguage file: {0}, not found. Created a empty file.", fileLocation);
            }
            return globalList;
        }

        //Read From Excelfile
        private static DataSet ReadFromExcelTable(string fileLocation)
        {
            // Returned in every case, empty when the file or the connection is missing.
            DataSet dataSet = new DataSet();

            if (!File.Exists(fileLocation))
            {
                Console.WriteLine("File at {0} does not exist.", fileLocation);
                return dataSet;
            }

            // HDR=YES makes the provider treat the first sheet row as column names, so data starts
            // on the second row; this path needs the ACE provider whatever the OS.
            string connectionString = "Provider=Microsoft.ACE.OLEDB.12.0;Data Source=" + fileLocation + ";Extended Properties='Excel 8.0;HDR=YES';";

            OleDbConnection cnAltLanguage;
            OleDbCommand cmd;

            try
            {
                cnAltLanguage = new OleDbConnection(connectionString);
                cnAltLanguage.Open();
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error: Failed to create a database connection. \n{0}", ex.Message);
                return dataSet;
            }


            // The schema rowset lists worksheets and named ranges as tables, and each TABLE_NAME
            // is queried in full.
            DataTable tableCollection = cnAltLanguage.GetOleDbSchemaTable(OleDbSchemaGuid.Tables, null);
            String tableName;

            cmd = new OleDbCommand { Connection = cnAltLanguage };
            foreach (DataRow dRow in tableCollection.Rows)
            {
                tableName = dRow["TABLE_NAME"].ToString();
                // Doubling "]" keeps a name containing that character intact inside the
                // bracket-quoted identifier.
                cmd.CommandText = string.Format("SELECT * FROM [{0}]", tableName.Replace("]", "]]"));

                DataTable dataTable = new DataTable();
                dataTable.TableName = tableName;

                OleDbDataAdapter da = new OleDbDataAdapter(cmd);
                // Each sheet becomes a DataTable named after its schema entry, in schema order.
                da.Fill(dataTable);
                dataSet.Tables.Add(dataTable);
            }

            //we are done with the connection so close it down
            cmd = null;
            // Closed only after all sheets have been read, because each Fill uses this connection.
            cnAltLanguage.Close();
            return dataSet;
        }

        /// <summary>
        /// Same flow as fnPopulateListFromDataBase: stage one table's strings, filter them into
        /// globalList, then clear the staging list before the next table.
        /// </summary>
        private static LinkedList<char> PopulateListFromDataSet(DataSet dataSet)
        {
            LinkedList<char> globalList = new LinkedList<char>();
            LinkedList<string> holdingList = new LinkedList<string>();

            foreach (DataTable table in dataSet.Tables)
            {
                CheckColumnsAndPopulateList(table, holdingList);

                ParseAndCleanList(holdingList, globalList);

                holdingList.Clear();
            }

            LinkedListMergeSort(globalList);

            return globalList;
        }

        /// <summary>
        /// Same as fnCheckColumnAndPopulateList: only string columns and non-null cells are taken,
        /// added at the front of the list.
        /// </summary>
        private static int CheckColumnsAndPopulateList(DataTable table, LinkedList<string> holdingList)
        {
            DataRowCollection rows;
            DataColumnCollection columns;

            try
            {
                rows = table.Rows;
                columns = table.Columns;
            }
            catch
            {
                Console.Write("Data Table does not contain information!");
                return 0;
            }


            for (int i = 0; i < columns.Count; i++)
            {
                if (columns[i].DataType.Equals(typeof(string)))
                {
                    for (int j = 0; j < rows.Count; j++)
                    {
                        if (!DBNull.Value.Equals(rows[j][i]))
                        {
                            holdingList.AddFirst((string)rows[j][i]);
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Same invariant as fnParseAndCleanList: parsedList stays sorted and duplicate-free, and
        /// charList mirrors it for the BinarySearch.
        /// </summary>
        private static int ParseAndCleanList(LinkedList<string> originList, LinkedList<char> parsedList)
        {

            // CopyTo fills the array in list order, so it is sorted exactly when parsedList is.
            char[] charList = new char[parsedList.Count];
            parsedList.CopyTo(charList, 0);

            foreach (string sCurrentString in originList)
            {
                for (int j = 0; j < sCurrentString.Length; j++)
                {
                    char charToWrite = sCurrentString[j];
                    //if current char is space no point in adding to list. As its no point testing chars. So only check if its not a space or non-presentable charchter
                    if (charToWrite >= 12288 && charToWrite <= 65535 && Array.BinarySearch(charList, charToWrite) < 0)
                    {
                        // The insertion is followed by a sort and a new snapshot, for the same
                        // reason as in the instance version.
                        parsedList.AddFirst(charToWrite);

                        LinkedListMergeSort(parsedList);
                        charList = new char[parsedList.Count];
                        parsedList.CopyTo(charList, 0);
                    }
                }
            }

            return 1;
        }

        //MergeSort the LinkedList
        private static int LinkedListMergeSort(LinkedList<char> llListToSort)
        {
            //It is not possible to sort a 1 element list or list with no elements so we return in the list is that small
            if (llListToSort.Count <= 1) { return 1; }
            // Same algorithm as fnLinkedListMergeSort; for example, [2,1] splits into [2] and [1]
            // and merges to [1,2].
            LinkedList<char> llTempList1 = new LinkedList<char>();
            LinkedList<char> llTempList2 = new LinkedList<char>();
            LinkedListNode<char> llCurrentNode;
            int llCount = 0;
            llCurrentNode = llListToSort.First;
            for (; llCount < llListToSort.Count / 2; llCount++)
            {
                llTempList1.AddLast(llCurrentNode.Value);
                llCurrentNode = llCurrentNode.Next;
            }
            for (; llCount < llListToSort.Count; llCount++)
            {
                llTempList2.AddLast(llCurrentNode.Value);
                if (!llCurrentNode.Equals(llListToSort.Last))
                {
                    llCurrentNode = llCurrentNode.Next;
                }
            }
            LinkedListMergeSort(llTempList1);
            LinkedListMergeSort(llTempList2);

            LinkedListNode<char> node1 = llTempList1.First;
            LinkedListNode<char> node2 = llTempList2.First;
            llListToSort.Clear();
            // One value is moved per pass; ties are taken from the second list, and an empty side
            // is drained from the other.
            for (int i = llTempList1.Count + llTempList2.Count, j = 0; j < i; j++)
            {
                if (llTempList2.Count == 0)
                {
                    llListToSort.AddLast(node1.Value);
                    llTempList1.Remove(llTempList1.First);
                    node1 = llTempList1.First;
                }
                else if (llTempList1.Count == 0)
                {
                    llListToSort.AddLast(node2.Value);
                    llTempList2.Remove(llTempList2.First);
                    node2 = llTempList2.First;
                }
                else if (node1.Value < node2.Value)
                {
                    llListToSort.AddLast(node1.Value);
                    llTempList1.Remove(llTempList1.First);
                    node1 = llTempList1.First;
                }
                else
                {
                    llListToSort.AddLast(node2.Value);
                    llTempList2.Remove(llTempList2.First);
                    node2 = llTempList2.First;
                }

            }

            return 1;
        }

    }
}
