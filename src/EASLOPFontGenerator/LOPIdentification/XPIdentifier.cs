/*
 * Reads the Local Operator Panels table from a Jet OLE DB database file and returns the IP
 * addresses of rows whose usealtlang and uselargefonts cells are both true. fnIdentifyXPs opens
 * the connection, loads the whole table into a DataSet, closes the connection, then passes the
 * loaded table to fnIPPopulator. fnIPPopulator finds the three columns by lowercase name and
 * filters the rows. A caught connection or query failure, or a missing column, yields an empty
 * list.
 */
namespace EASLOPFontGenerator.LOPIdentification
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.OleDb;
    /// <summary>
    /// Class responsible for identifying instances of XPs that have a Local Operator Panel enabled, as well as true values for both uselargefonts, and usealtlang.
    /// </summary>
    internal class XPIdentifier
    {
        private string sLopTable = "Local Operator Panels";
        /// <summary>
        /// These names are compared against lowercased column names, so they must stay lowercase to
        /// match.
        /// </summary>
        private string sLOPIPCol = "ipaddress";
        private string sLOPFontTypeCol = "usealtlang";
        private string sLOPFontSizeCol = "uselargefonts";

        internal LinkedList<string> fnIdentifyXPs(string sPraxisConfigLoc)
        {
            LinkedList<string> llIPList = new LinkedList<string>();
            string sConn = @"Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + sPraxisConfigLoc;
            DataSet dsLOPTable = new DataSet();
            OleDbConnection connection = null;
            DataTable dtLopTable;

            try
            { connection = new OleDbConnection(sConn); connection.Open(); }
            catch (Exception e) { Console.WriteLine("Error: Failed to create a database connection. \n{0}", e.Message); return llIPList; }

            try
            {
                OleDbDataAdapter dataAdapter = new OleDbDataAdapter();
                OleDbCommand selectCommand = new OleDbCommand(String.Format("SELECT * FROM [{0}]", sLopTable), connection);
                dataAdapter.SelectCommand = selectCommand;
                dataAdapter.Fill(dsLOPTable, sLopTable);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error: Failed to retrieve the required data from the DataBase.\n{0}", e.Message); return llIPList;
            }
            finally
            {
                // Close runs whether or not the fill succeeds; the rows are already copied into
                // the DataSet, so they are read after the connection is closed.
                connection.Close();
            }
            // Fill added the single table named after sLopTable to an empty DataSet, so index 0 is
            // that table.
            dtLopTable = dsLOPTable.Tables[0];
            fnIPPopulator(ref dtLopTable, ref llIPList);
            return llIPList;
        }

        private void fnIPPopulator(ref DataTable dtLopDataTable, ref LinkedList<string> llIPList)
        {
            int iIPCol = -1, iFontTypeCol = -1, iFontSizeCol = -1;
            DataRowCollection rowCollection = dtLopDataTable.Rows;
            DataColumnCollection DColCollection = dtLopDataTable.Columns;

            for (int iTraverseVar = 0; iTraverseVar < DColCollection.Count; ++iTraverseVar)
            {
                // Lowercasing makes the match case-insensitive, so a column named "IPAddress" is
                // still found.
                string sColumnName = DColCollection[iTraverseVar].ColumnName.ToLower();

                if (sColumnName.Equals(sLOPIPCol))
                    iIPCol = iTraverseVar;

                else if (sColumnName.Equals(sLOPFontTypeCol))
                    iFontTypeCol = iTraverseVar;

                else if (sColumnName.Equals(sLOPFontSizeCol))
                    iFontSizeCol = iTraverseVar;
            }
            // If any of the three columns is absent, the list is left empty.
            if (iIPCol == -1 || iFontTypeCol == -1 || iFontSizeCol == -1)
                return;

            for (int iTraverseVar = 0; iTraverseVar < rowCollection.Count; ++iTraverseVar)
            {
                // This check comes before the string cast below, which would fail on a DBNull IP
                // cell.
                if (DBNull.Value.Equals(rowCollection[iTraverseVar][iIPCol]) || DBNull.Value.Equals(rowCollection[iTraverseVar][iFontTypeCol]) || DBNull.Value.Equals(rowCollection[iTraverseVar][iFontSizeCol]))
                {
                    continue;
                }
                // Only a boxed Boolean true passes; a numeric 1 in either flag column would not.
                if (true.Equals(rowCollection[iTraverseVar][iFontSizeCol]) && true.Equals(rowCollection[iTraverseVar][iFontTypeCol]))
                    llIPList.AddLast((string)rowCollection[iTraverseVar][iIPCol]);
            }
        }
    }
}
