using System;
using System.Data;
using System.Data.OleDb;
using System.Collections.Generic;
using Microsoft.Win32;
using System.IO;

namespace TFTFontGenerator.TFTIdentification
{
    class TFTIdentifier
    {
         private struct PraxisDataTable {
            public string name;
            public string[] columns;
        }
        
        /// <summary>
        /// Returns 1 on success and 0 on any failure; results are appended to the caller's lists,
        /// and the two lists are filled in matching XP order.
        /// </summary>
        internal int fnIdentifyXPs( string sPraxisConfigLoc, ref LinkedList<int> llXPNumbers, ref LinkedList<string> llXPIPs )
        {
            // determining the appropriate connection string to connect with the DB...
            string sAceClsid = "";
            RegistryKey classKey = Registry.ClassesRoot.OpenSubKey("Microsoft.ACE.OLEDB.12.0\\CLSID");
            if( classKey != null ) {
                sAceClsid = classKey.GetValue(null).ToString();
                classKey.Close();
            }
            // basically finding the OS
            string sConnection = "";
            // Throws if PROCESSOR_ARCHITECTURE is not set, because ToUpper is called on the result
            // directly.
            string currOSArch = System.Environment.GetEnvironmentVariable("PROCESSOR_ARCHITECTURE").ToUpper();
            Boolean boSysWow = false;
            if( Directory.Exists("C:\\Windows\\SysWow64") ) { boSysWow = true; }
            // Jet is chosen only for a 32-bit process on a system with no SysWow64 folder, meaning
            // a purely 32-bit Windows.
            if( currOSArch == "X86" && !boSysWow ) {
                sConnection = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sPraxisConfigLoc + ";Persist Security Info=True";
            }
            // A non-short-circuit &, so both sides are always evaluated; when SysWow64 exists and
            // the ACE class is registered, this overrides the Jet string chosen above.
            if( sAceClsid != "" & boSysWow) {
                sConnection = "Provider =Microsoft.ACE.OLEDB.12.0;Data Source=" + sPraxisConfigLoc + ";Persist Security Info=True";
            }
            // if none of the two able to find a connection string, use the best guess!
            if( sConnection == "" ) {
                sConnection = @"Provider=Microsoft.Jet.OLEDB.4.0;Mode=Share Deny None;" +
                                     @"Data Source=" + sPraxisConfigLoc + ";";
            }


            // the dataset under which a minimal set of tables is stored (limited to the tables pertinent to the current function of the fn)
            DataSet dsConfigDb = new DataSet();
            OleDbConnection oledbConection = null;

            // 1. first create an OleDb Connection and open it
            try {
                oledbConection = new OleDbConnection( sConnection );
                oledbConection.Open();
            }catch( Exception e ) {
                Console.WriteLine("Error: Failed to create a database connection. \n{0}", e.Message);
                return 0;
            }

            // 2. using the open connection create a command and use the adapter to form a table and add to the DataSet
            try {
                // Each SELECT names its columns in brackets, so the filled tables carry exactly
                // the column names that the populaters search for.
                foreach( PraxisDataTable oTable in pdtTableCollection ) {            
                    string pdtCols = "";
                    for( int ind=0; ind < oTable.columns.Length; ind++) {
                        if( ind==0 ) {
                            pdtCols = string.Format("[{0}]", oTable.columns[ind]);
                        }
                        else {
                            pdtCols += ", " + string.Format("[{0}]", oTable.columns[ind]);
                        }
                    }
                    OleDbCommand selectCommand = new OleDbCommand(
                        string.Format("SELECT {0} FROM [{1}]", pdtCols, oTable.name ), oledbConection );
                    OleDbDataAdapter tableAdapter = new OleDbDataAdapter();
                    tableAdapter.SelectCommand = selectCommand;
                    tableAdapter.Fill( dsConfigDb, oTable.name );
                }
            }catch( Exception e ) {
                Console.WriteLine("Error: Failed to retrieve the required data from the DataBase.\n{0}", e.Message);
                return 0;
            }finally {
                // Runs after both success and a failed fill, so the connection is closed before
                // the tables are read from the DataSet.
                oledbConection.Close();
            }

            #region BoardsTable
            // 3. filling up xpnumbers - you need this to process IPs
            DataTable dtBoardsTable = null;
            for( int ind= 0; ind < dsConfigDb.Tables.Count; ind++ ) {
                if( dsConfigDb.Tables[ind].TableName.Equals("Boards") ) {
                    // Picks index 0 rather than ind, so this relies on Boards being the first
                    // table filled; that holds because pdtTableCollection lists pdtBoards first,
                    // and reordering that array would hand the wrong table here.
                    dtBoardsTable = dsConfigDb.Tables[0]; //Boards Table is always at index 0
                    break;
                }
            }
            if( dtBoardsTable == null ) {
                Console.WriteLine("Error: \"Boards\" Table was not found in the dataset.");
                return 0;
            }

            fnXPNumPopulater(ref dtBoardsTable, ref llXPNumbers );
            // An empty result means no XP of a TFT type, reported as a failure.
            if( llXPNumbers == null || llXPNumbers.Count == 0 ) {
                Console.WriteLine("No XPs within Config.mdb found to be assigned of TFT types.");
                return 0;
            }
            #endregion

            #region XProcessorTable
            // 4. filling up the IPs list
            DataTable dtXprocessorTable = null;
            for( int ind= 0; ind < dsConfigDb.Tables.Count; ind++ ) {
                if( dsConfigDb.Tables[ind].TableName.Equals("XProcessor") ) {
                    dtXprocessorTable = dsConfigDb.Tables[ind]; //XProcessor Table is always at index 1
                    break;
                }
            }
            if( dtXprocessorTable == null ) {
                Console.WriteLine("Error: \"XProcessor\" Table was not found in the dataset.");
                return 0;
            }
            // Produces one IP for each XP number, in XP order: that of its first XProcessor row,
            // or null when it has none, so the two lists have the same length.
            fnIPPopulator( ref dtXprocessorTable, ref llXPNumbers, ref llXPIPs );
            #endregion
            return 1;

        }
        private static PraxisDataTable pdtBoards = new PraxisDataTable { 
            name = "Boards", 
            columns = new string[] { "XProcessorNumber", "BoardType" } 
        };
        private static PraxisDataTable pdtXProcessor = new PraxisDataTable {
            name = "XProcessor",
            columns = new string[]{ "XProcessorNumber", "IPAddress" }
        };
        /// <summary>
        /// The order here sets the order of tables in the DataSet, and the Boards lookup depends on
        /// Boards staying first.
        /// </summary>
        private static PraxisDataTable[] pdtTableCollection = {
            pdtBoards,
            pdtXProcessor
        };

        private void fnXPNumPopulater( ref DataTable dtTFTDataTable, ref LinkedList<int> llXPNumbers ) {
            DataRowCollection rows = dtTFTDataTable.Rows;
            int iXPNumColInd = -1;
            // Starts at 1 rather than -1, so the check for a missing BoardType column below can
            // never trigger, and a missing column would leave index 1 in use.
            int iBrdTypeColInd = 1;
            string xpNumberColumn = "XProcessorNumber"; // possible arguments to be sent from the main function
            string boardTypeColumn = "BoardType"; 

            // identifying the index for the xp numeberints...
            for (int columnInd=0; columnInd < dtTFTDataTable.Columns.Count; columnInd++ ) {
                if( dtTFTDataTable.Columns[columnInd].ColumnName.Equals(xpNumberColumn) ) {
                    iXPNumColInd = columnInd;
                    break;
                }
            }
            if( iXPNumColInd < 0 ) {
                Console.WriteLine("Error: \"XProcessorNumber\" column could not be found in \"Boards\" table.");
                return;
            }
            // identifying the column for the board types - validating which XPs are assigned to TFT Display
            for (int columnInd=0; columnInd < dtTFTDataTable.Columns.Count; columnInd++ ) {
                if( dtTFTDataTable.Columns[columnInd].ColumnName.Equals(boardTypeColumn) ) {
                    iBrdTypeColInd = columnInd;
                    break;
                }
            }
            if( iBrdTypeColInd < 0 ) {
                Console.WriteLine("Error: \"BoardType\" column could not be found in \"Boards\" table.");
                return;
            }
            for( int ind=0; ind < rows.Count; ind++ ) {
                // The cast is an unboxing cast, so it throws if the column holds DBNull or a type
                // other than Int32.
                int boardType = (int)rows[ind][iBrdTypeColInd];
                if( boardType == (int)XPTypeDefs.TFT_8_4 || 
                    boardType == (int)XPTypeDefs.TFT_8_4_TOUCH || 
                    boardType == (int)XPTypeDefs.TFT_5_7 )
                {
                    llXPNumbers.AddLast( (int)rows[ind][iXPNumColInd] );
                }
            }
        }

        private void fnIPPopulator( ref DataTable dtTFTDataTable, ref LinkedList<int> llXPNums, ref LinkedList<string> llIPList) {
            DataRowCollection rows = dtTFTDataTable.Rows;
            int iXPNumColInd = -1;
            int iXPIPColInd = -1;
            string xpNumberColumn = "XProcessorNumber"; // possible arguments to be sent from the main function
            string ipAddressColumn = "IPAddress"; 

            // validating the column names within the source table...
            for (int columnInd=0; columnInd < dtTFTDataTable.Columns.Count; columnInd++ ) {
                if( dtTFTDataTable.Columns[columnInd].ColumnName.Equals(xpNumberColumn) ) {
                    iXPNumColInd = columnInd;
                    break;
                }
            }
            if( iXPNumColInd < 0 ) {
                Console.WriteLine("Error: \"XProcessorNumber\" column could not be found in \"XProcessor\" table.");
                return;
            }
            for (int columnInd=0; columnInd < dtTFTDataTable.Columns.Count; columnInd++ ) {
                if( dtTFTDataTable.Columns[columnInd].ColumnName.Equals(ipAddressColumn) ) {
                    iXPIPColInd = columnInd;
                    break;
                }
            }
            if( iXPIPColInd < 0 ) {
                Console.WriteLine("Error: \"IPAddress\" column could not be found in \"XProcessor\" table.");
                return;
            }

            // Scans the rows for each XP number up to its first match; with n XPs and m rows this
            // makes at most n times m comparisons, for example 10 XPs and 50 rows give 500.
            foreach( int iXPNum in llXPNums ) {
                string sXPIP = null;
                for( int ind=0; ind < rows.Count && sXPIP == null; ind++ ) {
                    if( (int)rows[ind][iXPNumColInd] == iXPNum ) {
                        // Throws on a DBNull IP value because of the direct string cast.
                        sXPIP = (string)rows[ind][iXPIPColInd];
                    }
                }
                llIPList.AddLast(sXPIP);
            }
        }

        /// <summary>
        /// Values as stored in the BoardType column; only these three types count as display
        /// boards.
        /// </summary>
        enum XPTypeDefs 
        {
            TFT_8_4 = 6022640, 
            TFT_8_4_TOUCH = 6022641,
            TFT_5_7 = 930980
        }
    }
}
