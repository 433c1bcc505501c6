// Stand-in for the spreadsheet library ExcelLibrary, which NuGet does not serve: it reads .xls
// workbooks through NPOI and offers only the members that the AltLanguage table reader calls.
using System.Collections.Generic;
using System.IO;
using NPOI.HSSF.UserModel;
using NPOI.SS.UserModel;

namespace ExcelLibrary.BinaryFileFormat
{
    /// <summary>
    /// Decodes an .xls file. The path may carry backslashes: a managed FileStream opens it, so
    /// MONO_IOMAP maps them.
    /// </summary>
    public static class WorkbookDecoder
    {
        public static IWorkbook Decode(string sFileLocation)
        {
            using (FileStream fsWorkbook = new FileStream(sFileLocation, FileMode.Open, FileAccess.Read))
            {
                return new HSSFWorkbook(fsWorkbook);
            }
        }
    }
}

namespace ExcelLibrary.SpreadSheet
{
    public class Workbook
    {
        public List<Worksheet> Worksheets = new List<Worksheet>();

        /// <summary>
        /// Throws when the file is not a readable workbook.
        /// </summary>
        public static Workbook Load(string sFileLocation)
        {
            IWorkbook wbDecoded = BinaryFileFormat.WorkbookDecoder.Decode(sFileLocation);
            Workbook wbLoaded = new Workbook();
            for (int i = 0; i < wbDecoded.NumberOfSheets; i++)
            {
                wbLoaded.Worksheets.Add(new Worksheet { Cells = new CellCollection(wbDecoded.GetSheetAt(i)) });
            }
            return wbLoaded;
        }
    }

    public class Worksheet
    {
        public CellCollection Cells;
    }

    public class CellCollection
    {
        private ISheet shSheet;

        internal CellCollection(ISheet shSource) { shSheet = shSource; }

        public int FirstRowIndex { get { return shSheet.FirstRowNum; } }

        public int LastRowIndex { get { return shSheet.LastRowNum; } }

        /// <summary>
        /// A cell that isn't there reads as an empty one.
        /// </summary>
        public Cell this[int iRow, int iColumn]
        {
            get
            {
                IRow rwRow = shSheet.GetRow(iRow);
                return new Cell(rwRow == null ? null : rwRow.GetCell(iColumn));
            }
        }
    }

    public class Cell
    {
        private ICell clCell;

        internal Cell(ICell clSource) { clCell = clSource; }

        public override string ToString() { return clCell == null ? "" : clCell.ToString(); }
    }
}
