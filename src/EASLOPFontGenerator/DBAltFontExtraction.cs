/*
 * Collects the distinct characters from 0x3000 upward that appear in text columns of a fixed set
 * of Config.mdb tables, and returns them in ascending order. ReadFromDatabase fills one DataSet
 * table per entry in pdtTableCollection. fnPopulateListFromDataBase then walks each table:
 * fnCheckColumnAndPopulateList gathers its non-null string values, and fnParseAndCleanList adds
 * each new character to the shared result list. New characters are found by binary search over an
 * array copy of the result list, which is why that list is re-sorted after every insertion.
 */
using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;

namespace EASLOPFontGenerator
{
    class DBAltFontExtraction
    {
        /// <summary>
        /// A database that cannot be opened yields an empty DataSet and so an empty list, not an
        /// exception.
        /// </summary>
        internal LinkedList<char> fnLOPLanguageExtraction(string sPraxisConfigLoc)
        {
            DataSet dsConfigData = ReadFromDatabase(sPraxisConfigLoc);
            return fnPopulateListFromDataBase(ref dsConfigData);
        }

        /// <summary>
        /// On a connection failure, returns an empty set; a table that cannot be read is left out
        /// and the tables after it are still read.
        /// </summary>
        private DataSet ReadFromDatabase(string sPraxisConfigLoc)
        {
            // Jet 4.0 is fixed here, and sPraxisConfigLoc must be the full path of the .mdb file
            // itself.
            string sDBPath = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Data Source=" + sPraxisConfigLoc;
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
                return dsDataSet;
            }

            try
            {
                OleDbDataAdapter daCtrlAdap = new OleDbDataAdapter();
                OleDbCommand queryCtrlHlist;
                for (int i = 0; i < pdtTableCollection.Length; i++)
                {
                    string sCmd = "";
                    // Each column name is wrapped in brackets so that names clashing with SQL
                    // keywords, such as Default, are read as column names.
                    for(int j = 0; j < pdtTableCollection[i].columns.Length; j++)
                    {
                        if (j == 0)
                        {
                            sCmd = string.Format("[{0}]", pdtTableCollection[i].columns[j]);                          
                        }
                        sCmd = sCmd + ", " + string.Format("[{0}]", pdtTableCollection[i].columns[j]);
                    }
                    // The table name is bracketed too, which "Diagnostic Messages" needs because
                    // of its space.
                    queryCtrlHlist = new OleDbCommand(string.Format(@"SELECT {0} FROM [{1}]", sCmd, pdtTableCollection[i].name), cnDBConnection);
                    daCtrlAdap.SelectCommand = queryCtrlHlist;
                    try
                    {
                        // Each Fill adds a DataTable named after the Praxis table, so the
                        // DataSet's tables follow the order of pdtTableCollection.
                        daCtrlAdap.Fill(dsDataSet, pdtTableCollection[i].name);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error: Failed to read table {0} from the DataBase.\n{1}", pdtTableCollection[i].name, e.Message);
                    }
                }
            } 
            catch(Exception e) {
                Console.WriteLine("Error: Failed to retrieve the required data from the DataBase.\n{0}", e.Message);
                return dsDataSet;
            }
            finally
            {
                // Closes the connection after the loop, after a failed read and before the success
                // return alike.
                cnDBConnection.Close();
            }
            return dsDataSet;
        }

        /// <summary>
        /// llStringHolder is cleared after each table, so each table's strings are parsed only
        /// once. llCJKData carries over between tables, so a character seen in an earlier table is
        /// not added again.
        /// </summary>
        private LinkedList<char> fnPopulateListFromDataBase(ref DataSet dsConfigData)
        {
            LinkedList<Char> llCJKData = new LinkedList<Char>();
            LinkedList<string> llStringHolder = new LinkedList<string>();
            DataTable dtTableToCheck;

            foreach (DataTable dwCurrentTable in dsConfigData.Tables)
            {
                dtTableToCheck = dwCurrentTable;
                fnCheckColumnAndPopulateList(ref dtTableToCheck, ref llStringHolder);
                fnParseAndCleanList(ref llStringHolder, ref llCJKData);
                llStringHolder.Clear();
            }
            // fnParseAndCleanList already re-sorts after each insertion; for zero or one element
            // this call returns at once.
            fnLinkedListMergeSort(ref llCJKData);

            return llCJKData;
        }

        /// <summary>
        /// Reads every column whose DataType is string, whatever its name, and adds each non-DBNull
        /// cell. AddFirst stores the values in reverse reading order, which does not matter because
        /// only the set of characters is used. Returns 1 once the table's rows and columns are
        /// reachable.
        /// </summary>
        private int fnCheckColumnAndPopulateList(ref DataTable dcCurrentTable, ref LinkedList<string> llHoldingList)
        {
            DataRowCollection drCurrRowCollection;
            DataColumnCollection dcCurrColumnCollection;

            try
            {
                drCurrRowCollection = dcCurrentTable.Rows;
                dcCurrColumnCollection = dcCurrentTable.Columns;
            }
            catch
            {
                Console.Write("Data Table does not contain information!");
                return 0;
            }
            for (int i = 0; i < dcCurrColumnCollection.Count; i++)
            {
                if (dcCurrColumnCollection[i].DataType.Equals(typeof(string)))
                {
                    for(int j = 0; j < drCurrRowCollection.Count; j++)                
                    {
                        if (!DBNull.Value.Equals(drCurrRowCollection[j][i]))
                        {
                            llHoldingList.AddFirst((string)drCurrRowCollection[j][i]);
                        }
                    }
                }
            }

            return 1;
        }

        /// <summary>
        /// Adds each character of each string that is at least 0x3000 and not yet in llParsedList.
        /// With an empty llOriginList the loop runs zero times and the list is left unchanged.
        /// </summary>
        private int fnParseAndCleanList(ref LinkedList<string> llOriginList, ref LinkedList<Char> llParsedList)
        {
            string sHolder;
            LinkedListNode<string> origListStart;

            try
            {
                origListStart = llOriginList.First;
            }
            catch
            {
                Console.Write("List is Empty!");
                return 0;
            }
            Char[] cArrToBsearch;
            // cArrToBsearch mirrors llParsedList in ascending order, as Array.BinarySearch
            // requires.
            if (llParsedList.Count != 0)
            {
                cArrToBsearch = ToArray(ref llParsedList);
            }
            else
            {
                cArrToBsearch = new Char[0];
            }
            for (int i = 0; i < llOriginList.Count; i++)
            {
                sHolder = origListStart.Value;
                for(int j = 0; j < sHolder.Length; j++)
                {
                    Char cCharHolder = sHolder[j];
                    // A char never exceeds 0xFFFF, so only the lower bound filters: 'A' (0x41) is
                    // skipped and 0x4E2D is kept. UTF-16 surrogate halves (0xD800 to 0xDFFF) also
                    // pass and are stored as separate chars.
                    if(cCharHolder >= 0x3000 && cCharHolder <= 0XFFFF)
                    {
                        // A negative result means not found. Example: with {0x3001, 0x4E2D},
                        // searching for 0x4E00 gives ~1 = -2. The character is added, the list is
                        // sorted to {0x3001, 0x4E00, 0x4E2D} and the array is rebuilt, so a later
                        // 0x4E00 gives 1 and is skipped.
                        if(Array.BinarySearch(cArrToBsearch, cCharHolder) < 0)
                        {
                            llParsedList.AddFirst(cCharHolder);
                            fnLinkedListMergeSort(ref llParsedList);
                            cArrToBsearch = ToArray(ref llParsedList);
                        }
                    }
                }
                origListStart = origListStart.Next;
            }

            return 1;
        }

        /// <summary>
        /// Sorts the list ascending in place. The first Count/2 values go to llLeft and the rest to
        /// llRight; each half is sorted recursively, then llListToSort is cleared and refilled by
        /// merging. Equal values are all kept, and on a tie the right half's value is taken first.
        /// Example: {0x4E2D, 0x3001, 0x4E00} splits into {0x4E2D} and {0x3001, 0x4E00} and merges
        /// to {0x3001, 0x4E00, 0x4E2D}.
        /// </summary>
        private int fnLinkedListMergeSort(ref LinkedList<Char> llListToSort)
        {
            LinkedList<Char> llLeft = new LinkedList<Char>();
            LinkedList<Char> llRight = new LinkedList<Char>();
            if (llListToSort.Count <= 1)
            {
                return 1;
            }
            LinkedListNode<Char> cStart;
            int FirstHalfListIter = 0;
            cStart = llListToSort.First;
            for (; FirstHalfListIter < llListToSort.Count / 2; FirstHalfListIter++)
            {
                llLeft.AddLast(cStart.Value);
                cStart = cStart.Next;
            }
            for (; FirstHalfListIter < llListToSort.Count; FirstHalfListIter++)
            {
                llRight.AddLast(cStart.Value);
                // Keeps cStart on the last node rather than stepping to null after the final value
                // is copied.
                if (!cStart.Equals(llListToSort.Last))
                {
                    cStart = cStart.Next;
                }
            }
            fnLinkedListMergeSort(ref llLeft);
            fnLinkedListMergeSort(ref llRight);
            LinkedListNode<Char> llLeftNodeCounter = llLeft.First;
            LinkedListNode<Char> llRightNodeCounter = llRight.First;
            // The halves are separate lists holding copies of the values, so clearing the original
            // loses nothing.
            llListToSort.Clear();

            for (int i = 0, iSize = llLeft.Count + llRight.Count; i < iSize; i++)
            {
                if (llRight.Count == 0)
                {
                    llListToSort.AddLast(llLeftNodeCounter.Value);
                    llLeft.Remove(llLeft.First);
                    llLeftNodeCounter = llLeft.First;
                }
                else if (llLeft.Count == 0)
                {
                    llListToSort.AddLast(llRightNodeCounter.Value);
                    llRight.Remove(llRight.First);
                    llRightNodeCounter = llRight.First;
                }
                else if (llLeftNodeCounter.Value < llRightNodeCounter.Value)
                {
                    llListToSort.AddLast(llLeftNodeCounter.Value);
                    llLeft.Remove(llLeft.First);
                    llLeftNodeCounter = llLeft.First;
                }
                else
                {
                    llListToSort.AddLast(llRightNodeCounter.Value);
                    llRight.Remove(llRight.First);
                    llRightNodeCounter = llRight.First;
                }
            }

            return 1;
        }


        /// <summary>
        /// Copies the list into an array in list order. A null list throws on Count; the exception
        /// is caught and an empty array is returned.
        /// </summary>
        private char[] ToArray(ref LinkedList<Char> llListToConvert) 
        {
            Char[] cConverted;
            int iSize;
            try
            {
                iSize = llListToConvert.Count;
                cConverted = new Char[iSize];
            }
            catch
            {
                cConverted = new char[0];
                return cConverted;
            }

            LinkedListNode<Char> TempNode = llListToConvert.First;

            for (int i = 0; i < iSize; i++)
            {
                cConverted[i] = TempNode.Value;
                TempNode = TempNode.Next;
            }

            return cConverted;
        }

        /// <summary>
        /// Returns 0 for a null list and stores the char as the only element of an empty one.
        /// </summary>
        private int LLAddInOrder(ref LinkedList<Char> llListToAdd, Char cCharToAdd)
        {
            if(llListToAdd == null)
            {
                return 0;
            }
            if (llListToAdd.Count == 0)
            {
                llListToAdd.AddFirst(cCharToAdd);
                return 1;
            }
            LinkedListNode<Char> TempNode = llListToAdd.First;

            for (int i = 0; i < llListToAdd.Count; i++)
            {
                if (TempNode.Value < cCharToAdd)
                {
                    llListToAdd.AddBefore(TempNode, cCharToAdd);
                    return 1;
                }
            }
            llListToAdd.AddLast(cCharToAdd);
            return 1;
        }

        /// <summary>
        /// Names one table and the columns to select from it.
        /// </summary>
        struct PraxisDataTable
        {
            public string name;
            public string[] columns;
        }

        /// <summary>
        /// Fixed read order of the eleven tables. The static entries below are initialized before
        /// any instance is built, so this instance field sees them filled.
        /// </summary>
        PraxisDataTable[] pdtTableCollection = { pdtAlarmType, pdtChannels,
            pdtDiagnosticMessages, pdtEASGeneral, pdtEngUnits, pdtGroupsGeneral,
            pdtLanguage, pdtMimics, pdtPickTempCtrl, pdtPickTempDlg, pdtStatusTexts };

        static PraxisDataTable pdtAlarmType = new PraxisDataTable {name = "AlarmType",
            columns = new string[] { "Description", "Description_alt" } };
        static PraxisDataTable pdtChannels = new PraxisDataTable  {name = "Channels",
            columns = new string[]{ "Description", "Description_Alt", "EngUnits", "EngUnits_Alt" } };
        static PraxisDataTable pdtDiagnosticMessages = new PraxisDataTable  {name = "Diagnostic Messages",
            columns = new string[]{ "Messages", "Messages_alt" } };
        static PraxisDataTable pdtEASGeneral = new PraxisDataTable  {name = "EASGeneral",
            columns = new string[]{ "DescriptionGEA", "DescriptionGEA_alt", "TagNameDM", "DescriptionDM", "DescriptionDM_alt" } };
        static PraxisDataTable pdtEngUnits = new PraxisDataTable  {name = "EngUnits",
            columns = new string[]{ "EngUnits", "EngUnits_Alt" } };
        static PraxisDataTable pdtGroupsGeneral = new PraxisDataTable  {name = "GroupsGeneral",
            columns = new string[]{ "Description", "Description_alt" } };
        static PraxisDataTable pdtLanguage = new PraxisDataTable  {name = "Language",
            columns = new string[]{ "Language", "Language_alt" } };
        static PraxisDataTable pdtMimics = new PraxisDataTable  {name = "Mimics",
            columns = new string[]{ "Title", "Title_Alt" } };
        static PraxisDataTable pdtPickTempCtrl = new PraxisDataTable  {name = "PickTempCtrl",
            columns = new string[]{ "InfoText", "InfoText_Alt", "VarName" } };
        static PraxisDataTable pdtPickTempDlg = new PraxisDataTable  {name = "PickTempDlg",
            columns = new string[]{ "Name", "Title", "Title_Alt" } };
        static PraxisDataTable pdtStatusTexts = new PraxisDataTable  {name = "StatusTexts",
            columns = new string[]{ "Default", "Default_Alt", "Fail", "Fail_Alt", "LowStatus", "LowStatus_Alt",
                "HighStatus", "HighStatus_Alt" } };
    }
}
