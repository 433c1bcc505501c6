/*
 * Settings for one font size, passed by ref to TFTFontHandler.FontGenerator; the CJK plugin fills
 * seven, all sharing one character list and output folder.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data.OleDb;
using System.Data.Odbc;


namespace TFTFontGenerator
{
    public struct SFontGenerationInfo
    {
        public string sOutputDir;
        public string sFontName;
        public int iCharHeightPixels;
        public int iCharWidthPixels;
        public int iFontSize;
        public byte CorrectFactorX;
        public byte CorrectFactorY;
        public LinkedList<char> llCharacterList;
    }
}
