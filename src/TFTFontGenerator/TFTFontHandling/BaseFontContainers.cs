// Blank placeholders: the built-in glyph records of each size, for the characters in
// Font_Chars_Def, are not in these sources.
using System;

namespace TFTFontGenerator.TFTFontHandling
{
    /// <summary>
    /// Each FontN array holds the built-in glyph records of size N that are written ahead of the
    /// generated ones: a record word, then the glyph bits.
    /// </summary>
    public class BaseFontContainers
    {
        public UInt32[] Font_8 = new UInt32[0];
        public UInt32[] Font_10 = new UInt32[0];
        public UInt32[] Font_12 = new UInt32[0];
        public UInt32[] Font_14 = new UInt32[0];
        public UInt32[] Font_16 = new UInt32[0];
        public UInt32[] Font_24 = new UInt32[0];
        public UInt32[] Font_32 = new UInt32[0];
        public UInt16[] Font_Chars_Def = new UInt16[0];
    }
}
