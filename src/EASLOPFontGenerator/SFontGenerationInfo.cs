/*
 * Bundles the inputs for generating one font size: where output goes, which font, the pixel cell
 * size and which characters to render.
 */
using System.Data.OleDb;
using System.Data.Odbc;
using System.Collections.Generic;
using System.Security.Principal;

namespace EASLOPFontGenerator
{
    public struct SFontGenerationInfo
    {
        public string sOutputDir;
        public string sFontName;
        public int iCharHeightPixels;
        public int iCharWidthPixels;
        public int iFontSize;
        public LinkedList<char> llCharacterList;
    }
}
