/*
 * Turns a list of characters into a bitmap font sheet, then packs each glyph into 1-bit rows
 * appended to a binary font resource. FontGeneration keeps at most the first 1000 characters for
 * the resource. It writes any excess only as a bitmap in an Excluded folder, then calls
 * fnGenerateBitmapFile, fnGenerateBinFile and, for size 8 only, fnGenExistingList, in that order.
 * fnGenerateBitmapFile fills the bounding-box array and stores correction offsets in the info
 * structure. fnGenerateBinFile reads both of those, plus the saved bitmap, so it must run after it
 * with the same info and array. Size 8 creates the resource file from the base file; every other
 * size appends to that existing file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Text;
using System.Drawing.Drawing2D;
using Network;
using System.IO;
using TFTFontGenerator.TFTFontHandling;

namespace TFTFontGenerator
{
    class TFTFontGen
    {

        /// <summary>
        /// Per-size pixel offsets applied when drawing glyphs into their cells.
        /// fnGenerateBitmapFile picks a pair by iFontSize, and any other size gets 0,0. The chosen
        /// pair is also written into the binary block as the glyph corrector word.
        /// </summary>
        private const int iEightX = 0;
        private const int iEightY = 2;

        private const int iTenX = 0;
        private const int iTenY = 3;

        private const int iTwelveX = 1;
        private const int iTwelveY = 4;

        private const int iFourteenX = 1;
        private const int iFourteenY = 3;

        private const int iSixteenX = 1;
        private const int iSixteenY = 3;

        private const int iTwentyFourX = 1;
        private const int iTwentyFourY = 5;

        private const int iThirtyTwoX = 1;
        private const int iThirtyTwoY = 5;

        private const int iThirtySixX = 1;
        private const int iThirtySixY = 5;

        // lower-case only - suffix correction list for japanese fonts
        private string[] sCorrectionListJapanese = { "ms gothic", "ms pgothic", "ms mincho", "ms pmincho" };
        
        /// <summary>
        /// Byte patterns chosen by size in fnFontIDString and searched for in the base file header
        /// by fnLocatePattern, to find where that size's header entry sits.
        /// </summary>
        private byte[] btCJKEight = { 0x63, 0x0, 0x6A, 0x0, 0x6B, 0x0, 0x2D, 0x0, 0x38, 0x0 };
        private byte[] btCJKTen = { 0x63, 0x0, 0x6A, 0x0, 0x6B, 0x0, 0x2D, 0x0, 0x31, 0x0, 0x30, 0x0 };
        private byte[] btCJKTwelve = { 0x63, 0x0, 0x6A, 0x0, 0x6B, 0x0, 0x2D, 0x0, 0x31, 0x0, 0x32, 0x0 };
        private byte[] btCJKFourteen = { 0x63, 0x0, 0x6A, 0x0, 0x6B, 0x0, 0x2D, 0x0, 0x31, 0x0, 0x34, 0x0 };
        private byte[] btCJKSixteen = { 0x63, 0x0, 0x6A, 0x0, 0x6B, 0x0, 0x2D, 0x0, 0x31, 0x0, 0x36, 0x0 };
        private byte[] btCJKTwentyFour = { 0x63, 0x0, 0x6A, 0x0, 0x6B, 0x0, 0x2D, 0x0, 0x32, 0x0, 0x34, 0x0 };
        private byte[] btCJKThirtyTwo = { 0x63, 0x0, 0x6A, 0x0, 0x6B, 0x0, 0x2D, 0x0, 0x33, 0x0, 0x32, 0x0 };

        /// <summary>
        /// SInfo.sOutputDir must end with a path separator, because the three subfolder paths below
        /// are built by plain string concatenation. SInfo itself is only copied here, never
        /// assigned.
        /// </summary>
        internal void FontGeneration(ref SFontGenerationInfo SInfo)
        {
            SFontGenerationInfo SInfoActive;
            SFontGenerationInfo SInfoInActive;
            // Separate list into first1000 and excess of 1000
            LinkedList<char> llCharActive = new LinkedList<char>();
            LinkedList<char> llCharDormant = new LinkedList<char>();

            // Generated receives the bitmap and the binary resource, Debug receives the character
            // list, and Excluded receives the bitmap of characters beyond the first 1000.
            // fnGenerateBinFile looks for the base file one level above Generated.
            string sExtendedOut = SInfo.sOutputDir + @"CJKTFT\Generated\";
            string sDebugOut = SInfo.sOutputDir + @"CJKTFT\Debug\";
            string sExcludedOut = SInfo.sOutputDir + @"CJKTFT\Excluded\";

            if (SInfo.llCharacterList == null)
            {
                Console.WriteLine("Error: List of fonts to generate is null.");
                return;
            }

            System.Drawing.Rectangle[] boundingboxes = null;

            // Example: with 1200 characters, the first 1000 go to llCharActive and the remaining
            // 200 to llCharDormant. The node walk relies on Count matching the number of nodes.
            if (SInfo.llCharacterList.Count > 1000)
            {
                LinkedListNode<char> llL = SInfo.llCharacterList.First;
                for (int uiIndex = 0; uiIndex < 1000; uiIndex++)
                {
                    llCharActive.AddLast(llL.Value);
                    llL = llL.Next;
                }
                for (int uiDormIndex = 0; uiDormIndex < SInfo.llCharacterList.Count - 1000; uiDormIndex++)
                {
                    llCharDormant.AddLast(llL.Value);
                    llL = llL.Next;
                }

                // Generate Excluded File
                SInfoInActive = SInfo;
                SInfoInActive.llCharacterList = llCharDormant;
                SInfoInActive.sOutputDir = sExcludedOut;
                // Only a bitmap is made for the excluded characters. The bounding boxes it
                // produces are replaced by the active-list call below before any binary is
                // written.
                fnGenerateBitmapFile(ref SInfoInActive, ref boundingboxes);
            }

            SInfoActive = SInfo;
            // With 1000 or fewer characters, llCharActive stays empty and the original list is
            // used unchanged.
            if (llCharActive.Count > 0)
                SInfoActive.llCharacterList = llCharActive;
            // Generate Active File and patch files
            int iGenCode = 0;

            // Mode 0 (size 8) builds the resource from the whole base file and also writes the
            // existing list. Mode 1 (all other sizes) opens the resource already in Generated and
            // appends to it, so a size-8 run must have written it first.
            if (SInfo.iFontSize != 8)
            {
                iGenCode = 1;
            }
            
            SInfoActive.sOutputDir = sExtendedOut;
           
            // Order matters: the bitmap step saves the sheet, fills boundingboxes and sets the
            // correction factors in SInfoActive, and the binary step reads all three.
            fnGenerateBitmapFile(ref SInfoActive, ref boundingboxes);
            fnGenerateBinFile(ref SInfoActive, ref boundingboxes, iGenCode);

            SInfoActive.sOutputDir = sDebugOut;
            if (iGenCode == 0)
                fnGenExistingList(ref SInfoActive);
        }

        /// <summary>
        /// Draws each character into a grid of 16 cells per row. Each cell is iCharWidthPixels+2 by
        /// iCharHeightPixels+2 with a one-pixel red border, and the sheet is saved as
        /// Font_{size}_{width}.bmp. A first pass renders each glyph on a scratch bitmap to record
        /// its inked column range. A second pass draws the glyph shifted so its ink starts in the
        /// first column inside the border, and writes a marker pixel carrying the character code.
        /// </summary>
        private void fnGenerateBitmapFile(ref SFontGenerationInfo SInfo, ref System.Drawing.Rectangle[] boundingBoxes)
        {
            int CorrectFactorX = 0;
            int CorrectFactorY = 0;

            int uiCharLength = SInfo.llCharacterList.Count;
            int iFontSize_DivFactor = 2; // separators between cells

            // The font pixel height leaves room for the two border pixels, so 16-pixel cells are
            // drawn with a 14-pixel font.
            int iFCorrectedFontSize = SInfo.iCharHeightPixels - iFontSize_DivFactor;

            Font oBitmapFont = new Font(SInfo.sFontName, iFCorrectedFontSize, GraphicsUnit.Pixel);
            Font oPreProccesingFont = new Font(SInfo.sFontName, iFCorrectedFontSize, GraphicsUnit.Pixel);

            // This is the size of the character glyph
            int iBitWidth = SInfo.iCharWidthPixels;
            int iBitHeight = SInfo.iCharHeightPixels;

            // Check existance and accessibility of directory
            string sBitFilename = String.Format("Font_{0}_{1}.bmp", SInfo.iFontSize, SInfo.iCharWidthPixels);
            string sGFontComb = Path.Combine(SInfo.sOutputDir, sBitFilename);
            try
            {
                if (!Directory.Exists(SInfo.sOutputDir))
                {
                    Directory.CreateDirectory(SInfo.sOutputDir);
                }
            }
            catch
            {
                // The method returns without saving a bitmap, so the following fnGenerateBinFile
                // call will report that it cannot load one.
                Console.Write("Error: Directory could not be created or is non accessable");
                oBitmapFont.Dispose();
                oPreProccesingFont.Dispose();
                return;
            }

            // Rows of 16 cells, rounded up: 40 characters of 16x16 give 3 rows, 3*18 = 54 pixels.
            int iGMapHeight = ((uiCharLength + 16 - 1) / 16) * (iBitHeight + iFontSize_DivFactor);
            // Example: 16 cells of 16 pixels give 16 * 18 = 288 pixels across.
            int iGMapWidth = 16 * (iBitWidth + iFontSize_DivFactor);

            StringFormat format = new StringFormat();
            format.FormatFlags = StringFormatFlags.NoClip;
            format.Alignment = StringAlignment.Center;
            format.LineAlignment = StringAlignment.Center;
            format.SetMeasurableCharacterRanges(new CharacterRange[] { new CharacterRange(0, 1) });

            // Single-bit grid-fit rendering draws without antialiasing, so each pixel is either
            // painted or left transparent. This matches the bounding-box scan and the bit packing,
            // which both treat any non-zero alpha as ink.
            TextRenderingHint hint = TextRenderingHint.SingleBitPerPixelGridFit;

            using (Bitmap bmFontMap = new Bitmap(iGMapWidth, iGMapHeight))
            {
                using (Graphics gr = Graphics.FromImage(bmFontMap))
                {
                    bmFontMap.SetResolution(96, 96);
                    gr.TextRenderingHint = hint;
                    gr.PageUnit = GraphicsUnit.Pixel;

                    // Controllers for character extraction loops
                    int uiHController = 0;
                    int uiWController = 0;

                    switch(SInfo.iFontSize)
                    {
                        case 8:
                            CorrectFactorX = iEightX; CorrectFactorY = iEightY;
                            break;
                        case 10:
                            CorrectFactorX = iTenX; CorrectFactorY = iTenY;
                            break;
                        case 12:
                            CorrectFactorX = iTwelveX; CorrectFactorY = iTwelveY;
                            break;
                        case 14:
                            CorrectFactorX = iFourteenX; CorrectFactorY = iFourteenY;
                            break;
                        case 16:
                            CorrectFactorX = iSixteenX; CorrectFactorY = iSixteenY;
                            break;
                        case 24:
                            CorrectFactorX = iTwentyFourX; CorrectFactorY = iTwentyFourY;
                            break;
                        case 32:
                            CorrectFactorX = iThirtyTwoX; CorrectFactorY = iThirtyTwoY;
                            break;
                        case 36:
                            CorrectFactorX = iThirtySixX; CorrectFactorY = iThirtySixY;
                            break;
                        default:
                            CorrectFactorX = 0; CorrectFactorY = 0;
                            break;
                    }
                    // Populate CorrectFactor;
                    SInfo.CorrectFactorX = (byte)CorrectFactorX;
                    SInfo.CorrectFactorY = (byte)CorrectFactorY;

                    // PreProcessing Iteration
                    boundingBoxes = new Rectangle[SInfo.llCharacterList.Count];
                    using (Bitmap bmMeasurementFile = new Bitmap(iBitWidth, iBitHeight))
                    {
                        using (Graphics grLocal = Graphics.FromImage(bmMeasurementFile))
                        {
                            bmMeasurementFile.SetResolution(96, 96);
                            grLocal.TextRenderingHint = hint;
                            grLocal.PageUnit = GraphicsUnit.Pixel;

                            LinkedListNode<char> llLocalCharTest = SInfo.llCharacterList.First;
                            for (int uiCharIndexLocal = 0; uiCharIndexLocal < SInfo.llCharacterList.Count; uiCharIndexLocal++)
                            {
                                char cChar = llLocalCharTest.Value;
                                string sChar = String.Format("{0}", cChar);

                                // Clearing before each glyph stops the previous glyph's pixels
                                // from widening this glyph's box.
                                grLocal.Clear(Color.Transparent);
                                grLocal.FillRectangle(Brushes.Transparent, 0, 0, bmMeasurementFile.Width, bmMeasurementFile.Height);

                                // The measurement uses the same correction offset as the final
                                // pass, so the measured Left already includes CorrectFactorX.
                                Rectangle OutlineRect = new Rectangle(0 + CorrectFactorX, 0 + CorrectFactorY, iBitWidth, iBitHeight - 1);
                                grLocal.DrawString(sChar, oPreProccesingFont, Brushes.Black, OutlineRect, format);

                                Rectangle? box = GetGlyphBoundingBox(bmMeasurementFile,
                                    new Rectangle(0, 0, bmMeasurementFile.Width, bmMeasurementFile.Height));

                                // A glyph with no ink, such as a space, returns null.
                                // Rectangle.Empty then gives Left 0 and Width 0, so the glyph is
                                // not shifted and its record width is 0.
                                if (box.HasValue)
                                {
                                    boundingBoxes[uiCharIndexLocal] = box.Value;
                                }
                                else
                                {
                                    // in case of error return empty rectangle
                                    boundingBoxes[uiCharIndexLocal] = System.Drawing.Rectangle.Empty;
                                }
                                llLocalCharTest = llLocalCharTest.Next;
                            }
                        }
                    }

                    LinkedListNode<char> llChar = SInfo.llCharacterList.First;
                    for (int uiIndex = 0; uiIndex < SInfo.llCharacterList.Count; uiIndex++)
                    {
                        char cChar = llChar.Value;
                        int iChar = cChar;
                        // The character code is split into RGB so it can be stored as a marker
                        // pixel; with a 16-bit char the red part is always 0.
                        Color cFontColor = Color.FromArgb(iChar >> 16, iChar >> 8, iChar & 0xFF);

                        // BITMAP GLYPH DRAWING

                        string sChar = String.Format("{0}", cChar);

                        // Cell outline
                        gr.DrawRectangle(Pens.Red, uiWController, uiHController, SInfo.iCharWidthPixels + 1, SInfo.iCharHeightPixels + 1);

                        // The draw origin subtracts the measured ink start. With CorrectFactorX 1
                        // and ink first found at x 3 during measurement, the ink lies 2 pixels
                        // right of the origin. The rectangle then starts at uiWController - 1, so
                        // the ink lands at uiWController + 1, the first column inside the border.
                        Color cPicturedFontGlyphColor = Color.Black;

                        // Throwing everything off by 1 pixel it seems -- hence the extra fifth parameter (1)
                        Rectangle OutlineRect = new Rectangle(uiWController + CorrectFactorX - boundingBoxes[uiIndex].Left + 1, uiHController + CorrectFactorY, iBitWidth, iBitHeight);
                        SolidBrush sbGlyph = new SolidBrush(cPicturedFontGlyphColor);
                        gr.DrawString(sChar, oBitmapFont, sbGlyph, OutlineRect, format);

                        SolidBrush sbCode = new SolidBrush(cFontColor);
                        // The marker pixel sits on the cell's bottom border at (uiWController+1,
                        // uiHController+iBitHeight+1), over the red outline. fnGenerateBinFile
                        // reads its green and blue values back from that exact position.
                        gr.FillRectangle(sbCode,
                            uiWController + 1,
                            uiHController + iBitHeight + 1,
                            1,
                            1);
                        sbGlyph.Dispose();
                        sbCode.Dispose();

                        // After 16 cells, uiWController equals 16 * (width + 2), the sheet width,
                        // so the next cell starts a new row.
                        uiWController += iBitWidth + iFontSize_DivFactor;
                        if (uiWController >= bmFontMap.Width)
                        {
                            uiWController = 0;
                            uiHController += iBitHeight + iFontSize_DivFactor;
                        }

                        llChar = llChar.Next;
                    }

                    gr.Flush();
                    // Backslashes in the built path are swapped for the platform separator so the
                    // save also works where '\' is not one.
                    bmFontMap.Save(sGFontComb.Replace('\\', Path.DirectorySeparatorChar));

                    bmFontMap.Dispose();
                }
            }
            format.Dispose();
            oBitmapFont.Dispose();
            oPreProccesingFont.Dispose();
        }


        /// <summary>
        /// Reloads the saved sheet and prepares the resource file: a copy of the base file in mode
        /// 0, or the existing file in mode 1. It patches one header field at the offset of this
        /// size's ID pattern, then appends a block. The block holds width, height, count, corrector
        /// word, the size's initial array, then a record word plus packed pixels per character, and
        /// finally a zero word.
        /// </summary>
        private void fnGenerateBinFile(ref SFontGenerationInfo SInfo, ref System.Drawing.Rectangle[] boundingBoxes, int iGenMode)
        {
            // CAREFUL -- The space inbetween the characters is corrected
            // in the bitmap, not in the print
            // in font generation we use more width and higher cells for glyph drawing
            // we need to recover the clean image in printing

            // Prepare bitmap size and other values
            string sBmpDirectory = SInfo.sOutputDir;
            int iCharHeight = SInfo.iCharHeightPixels;
            int iCharWidth = SInfo.iCharWidthPixels;
            string sBitFilename = String.Format("Font_{0}_{1}.bmp", SInfo.iFontSize, SInfo.iCharWidthPixels);
            // Uses the same name formula as fnGenerateBitmapFile, so both calls need the same
            // size, width and output directory.
            string sGFont = Path.Combine(sBmpDirectory, sBitFilename);

            Bitmap bmGlyphMap;
            try
            {
                bmGlyphMap = (Bitmap)Bitmap.FromFile(sGFont.Replace('\\', Path.DirectorySeparatorChar));
            }
            catch
            {
                Console.WriteLine("Error: Bitmap font file does not exist or could not be accessed.");
                return;
            }

            // Prepare binary patch file
            byte[] btBaseFont = null;
            string sBaseBin = "lp-cjk-base.bin";
            // From the Generated folder this resolves to the CJKTFT folder above it.
            string sBaseBinLoc = Path.Combine(SInfo.sOutputDir+@"..\", sBaseBin);
            BinaryReader binBaseFontReader;
            try
            {
                binBaseFontReader = new BinaryReader(new FileStream(sBaseBinLoc, FileMode.Open));
            }
            catch
            {
                Console.WriteLine("Error: fnGenerateBinFile could not find or access base file.");
                bmGlyphMap.Dispose();
                return;
            }

            // Strip header and/or shorten for generation
            if (iGenMode == 0)
            {
                // Mode 0 keeps the whole base file, since it is copied verbatim into the new
                // resource and searched for the ID pattern.
                btBaseFont = new byte[binBaseFontReader.BaseStream.Length];
                binBaseFontReader.Read(btBaseFont, 0, (Int32)binBaseFontReader.BaseStream.Length);
                binBaseFontReader.Close();
            }
            else
            {
                // iGenMode == 1 -- header only (1144 bytes)
                btBaseFont = new byte[1144];
                binBaseFontReader.Read(btBaseFont, 0, 1144);
                binBaseFontReader.Close();
            }

            // Create a new font resource binary-in-memory
            string sFontBinname = "lp-tft-cjk.bin";
            string sGFontBin = Path.Combine(sBmpDirectory, sFontBinname);
            FileStream fsFontBinWrite;
            try
            {
                if (!Directory.Exists(sBmpDirectory))
                {
                    Directory.CreateDirectory(sBmpDirectory);
                }

                // Create replaces any earlier resource. Open needs the file a size-8 run created,
                // and otherwise lands in the catch below.
                if (iGenMode == 0)
                {
                    fsFontBinWrite = new FileStream(sGFontBin, FileMode.Create);
                }
                else
                {
                    fsFontBinWrite = new FileStream(sGFontBin, FileMode.Open);
                }

            }
            catch
            {
                Console.WriteLine("Error: fnGenerateBinFile could not create or access write directory.");
                bmGlyphMap.Dispose();
                return;
            }


            int iHController = 0;
            int iWController = 0;
            int iCharLengthFile = SInfo.llCharacterList.Count;
            using (BinaryWriter binWrite = new BinaryWriter(fsFontBinWrite))
            {

                // Start Base File copy if no exists file was requeseted
                if (iGenMode == 0)
                {
                    // After this copy the output starts with the same bytes as btBaseFont, so an
                    // offset found in btBaseFont also points into the output.
                    binWrite.Write(btBaseFont);
                }

                UInt32 uiPointerHolder = 0;
                // Figure out our font type
                byte[] btFontIDString = fnFontIDString(SInfo.iFontSize);

                if (btFontIDString == null)
                {
                    Console.WriteLine("Error: ID String of font size could not be determined");
                    bmGlyphMap.Dispose();
                    return;
                }

                // uiPointerHolder receives the offset of the first match. In mode 1 only the first
                // 1144 bytes of the base file are searched.
                if (fnLocatePattern(ref btBaseFont, ref btFontIDString, ref uiPointerHolder) < 0)
                {
                    Console.WriteLine("Error: Could not find font information within base file header.");
                    bmGlyphMap.Dispose();
                    return;
                }

                // HEADER MODIFICATION SECTION//
                // The stream length is stored +0x28 (40) bytes after the font ID string
                // ALL information in LE

                // Firstly update the file stream length with some operations
                binWrite.BaseStream.Position = uiPointerHolder + (0xA * sizeof(UInt32)); // get to place with stream length
                // Before anything is appended, the stream length is the offset where the new block
                // will begin, plus the constant. Example: a 0x3000-byte base file stores
                // 0x80F03000 at pattern offset + 40.
                binWrite.Write((UInt32)(binWrite.BaseStream.Length + 0x80F00000));
                // Write before these values:
                binWrite.BaseStream.Position = binWrite.BaseStream.Length;

                // Static width and heights are kept for reference.
                // REASON: CJK special codes occupy different sizes but use the same reference -- used for space alignment
                binWrite.Write((UInt32)iCharWidth);    //uint01
                binWrite.Write((UInt32)iCharHeight);   //uint02

                UInt32[] uiFontInitialArray = fnFontInitialArray(SInfo.iFontSize);
                // special array gets adjusted to avoid crases.
                int iFontInitWidth = iCharWidth * iCharHeight / 32 + 1;
                // This is the number of 32-bit words per glyph: w*h/32 + 1, so 16x16 gives 9. The
                // initial array length divided by that counts its entries; 27 words would add 3 to
                // the character count.
                int iFontInitAdj_Factor = uiFontInitialArray.Length / iFontInitWidth;

                binWrite.Write((UInt32)(SInfo.llCharacterList.Count + iFontInitAdj_Factor)); //uiWCharNum (CHARS INCLUDED)

                UInt32 uiShiftLogic = ((UInt32)SInfo.CorrectFactorX << 8) | SInfo.CorrectFactorY;
                binWrite.Write(uiShiftLogic); //GlyphCorrector - 0xXXYY - XX = CorrectFactorX, YY = CorrectFactorY

                if (uiFontInitialArray != null)
                {
                    foreach (UInt32 uiFValue in uiFontInitialArray)
                    {
                        binWrite.Write(uiFValue);
                    }
                }

                for (int uiCharIndex = 0; uiCharIndex < SInfo.llCharacterList.Count; uiCharIndex++)
                {
                    // The wrap matches the bitmap layout. With a 288-pixel sheet, iWController
                    // reaches 288 after 16 cells, and 290/288 = 1 moves to the next cell row.
                    // Earlier cells give at most 272/288 = 0.
                    if ((iWController + 2) / bmGlyphMap.Width == 1)
                    {
                        iWController = 0;
                        iHController += iCharHeight + 2;
                    }

                    // Hack to make H controller access last line of pixels by just ONE PIXEL, allowing
                    // us to store the measurement
                    Color szCharStats = bmGlyphMap.GetPixel(iWController + 1, iHController + iCharHeight + 1);
                    UInt32 szCharWidth = (UInt32)boundingBoxes[uiCharIndex].Width;

                    // Record word: glyph width in the upper 16 bits, character code in the lower
                    // 16. Width 14 with code 0x4E00 gives 0x000E4E00.
                    UInt32 uiStorageHold = (((UInt32)szCharStats.G << 8) | (UInt32)szCharStats.B | (szCharWidth << 16));

                    // Write Width and Height of each character next then character data
                    // Write not in an if to allow space padding
                    binWrite.Write(uiStorageHold);    //uiRecord

                    // In the binfile characters are stored linearly as is in a single array
                    // In the structure we only need to patch each pixel from the bitmap
                    int iShiftPos = 0;
                    byte bCharPixelTarget = 0x00;
                    // Pixels are packed row by row, most significant bit first, and bits run on
                    // across row ends. Padding happens only at the end of the glyph: 16x16 is
                    // exactly 32 bytes, while 10x10 is 100 bits, written as 12 full bytes plus one
                    // partial byte.
                    for (int iHIterator = 0; iHIterator < iCharHeight; iHIterator++)
                    {
                        for (int iWIterator = 0; iWIterator < iCharWidth; iWIterator++)
                        {
                            // The +1 offsets skip the top and left border, so only interior pixels
                            // are read.
                            Color cValueHolder = bmGlyphMap.GetPixel(iWController + iWIterator + 1, iHController + iHIterator + 1);
                            if (cValueHolder.A != 0x00)
                                bCharPixelTarget |= (byte)((0x80 >> iShiftPos)); // Using 128 as initial shift factor to fill up bytes from left to rigth

                            iShiftPos += 1;
                            // Fill until we reach a byte, then clear and fill
                            if (iShiftPos >= 8)
                            {
                                binWrite.Write(bCharPixelTarget);
                                iShiftPos = 0;
                                bCharPixelTarget = 0x00;
                            }
                        }
                    }
                    // catch remaining bits
                    if (iShiftPos > 0)
                    {
                        binWrite.Write(bCharPixelTarget);
                        iShiftPos = 0;
                        bCharPixelTarget = 0x00;
                    }

                    // Same stride as the bitmap cells: glyph width plus two border pixels.
                    iWController += iCharWidth + 2;
                }

                // Padding for ISize messup
                binWrite.Write((UInt32)0);
                // Flushing writes out the buffered block; leaving the using block then closes the
                // file stream.
                binWrite.Flush();
                bmGlyphMap.Dispose();
            }
        }

        /// <summary>
        /// Writes each character as a 2-byte little-endian code, in list order, to ExistingList.bin
        /// in sOutputDir, replacing any earlier file. An empty list gives an empty file.
        /// </summary>
        public void fnGenExistingList(ref SFontGenerationInfo SInfo)
        {
            string sExistingListDirectory = SInfo.sOutputDir;

            string sExistingListName = "ExistingList.bin";
            string sExistingList = Path.Combine(sExistingListDirectory, sExistingListName);

            FileStream fsExistingListWrite;
            try
            {
                if (!Directory.Exists(sExistingListDirectory))
                {
                    Directory.CreateDirectory(sExistingListDirectory);
                }
                fsExistingListWrite = new FileStream(sExistingList, FileMode.Create);
            }
            catch
            {
                Console.WriteLine("Error: fnGenExistingList could not access or create directory or file");
                return;
            }

            using (BinaryWriter binWrite = new BinaryWriter(fsExistingListWrite))
            {
                LinkedListNode<char> llChar = SInfo.llCharacterList.First;
                for(int iCharIndex = 0; iCharIndex < SInfo.llCharacterList.Count; iCharIndex++)
                {
                    UInt16 uiChar = llChar.Value;
                    binWrite.Write(uiChar);
                    llChar = llChar.Next;
                }
                binWrite.Flush();
            }
        }

        // Utility Functions in TFTFontGen
        // Calculate collector rectangle for extra information -- e.g. shift correction
        private static Rectangle? GetGlyphBoundingBox(Bitmap bitmap, Rectangle outline)
        {
            // Extremes start reversed so the first inked pixel sets both bounds; if nothing is
            // inked, x_min stays at MaxValue.
            int x_max = Int32.MinValue;
            int x_min = Int32.MaxValue;
            int y_min = outline.Top;
            int y_max = outline.Bottom;

            // Only the horizontal ink range is measured; the vertical extent is always taken as
            // the whole outline.
            for (int x = outline.Left; x < outline.Right; ++x)
            {
                for (int y = outline.Top; y < outline.Bottom; ++y)
                {
                    Color pixel = bitmap.GetPixel(x, y);
                    if (pixel.A != 0x00)
                    {
                        // Use last *used* column as the X measure
                        if (x < x_min)
                        {
                            x_min = x;
                        }
                        if (x > x_max)
                        {
                            x_max = x;
                        }

                    }
                }
            }

            if (x_min == int.MaxValue)
            {
                return null;
            }

            // Height is outline.Bottom rather than a difference, which equals the bitmap height
            // when the outline starts at 0. Ink in columns 3 to 9 gives X 3 and width 7.
            Rectangle boundingBox = new Rectangle(x_min, y_min, x_max - x_min + 1, y_max);
            return boundingBox;
        }

        /// <summary>
        /// Scans start positions in order. Where a byte equals the first pattern byte, it compares
        /// the whole pattern at that position. The first full match sets uiPointerHolder and
        /// returns 1. With no match it returns -1 and leaves uiPointerHolder unchanged. On a
        /// partial match iCnt is reset to 0, so the next position is again tested against the first
        /// pattern byte.
        /// </summary>
        private Int32 fnLocatePattern(ref byte[] btHeaderInfo, ref byte[] btFontInfo, ref UInt32 uiPointerHolder)
        {
            // Create a register with pattern holding. If attribute position is wrong, reset holding compilation.
            Int32 iReturn = -1; // FoundPattern
            int iCnt = 0;       // FoundCounter
            UInt32 uiAcumul = 0;
            for (; uiAcumul <= btHeaderInfo.Length - btFontInfo.Length; uiAcumul++)
            {
                if (btHeaderInfo[uiAcumul] == btFontInfo[iCnt])
                {
                    for (int iTemp = 0; iTemp < btFontInfo.Length; iTemp++)
                    {
                        if (btHeaderInfo[uiAcumul + iTemp] != btFontInfo[iTemp])
                        {
                            iCnt = 0;
                            break;
                        }
                        else
                        {
                            iCnt++;
                        }
                    }
                    if (iCnt > 0)
                    {
                        uiPointerHolder = uiAcumul;
                        iReturn = 1;
                        break;
                    }
                }
            }
            return iReturn;
        }

        /// <summary>
        /// Returns the ID pattern for a size, or null for any size without a case, which makes
        /// fnGenerateBinFile print an error and stop.
        /// </summary>
        private byte[] fnFontIDString(Int32 iFontSize)
        {
            switch (iFontSize)
            {
                case 8:
                    return (btCJKEight);
                case 10:
                    return (btCJKTen);
                case 12:
                    return (btCJKTwelve);
                case 14:
                    return (btCJKFourteen);
                case 16:
                    return (btCJKSixteen);
                case 24:
                    return (btCJKTwentyFour);
                case 36:
                    return (btCJKThirtyTwo);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Creates a new BaseFontContainers on each call and returns its array for the size, or
        /// null for any size without a case.
        /// </summary>
        private UInt32[] fnFontInitialArray(Int32 iFontSize)
        {
            BaseFontContainers SBase = new BaseFontContainers();
            switch (iFontSize)
            {
                case 8:
                    return SBase.Font_8;
                case 10:
                    return SBase.Font_10;
                case 12:
                    return SBase.Font_12;
                case 14:
                    return SBase.Font_14;
                case 16:
                    return SBase.Font_16;
                case 24:
                    return SBase.Font_24;
                case 36:
                    return SBase.Font_32;
                default:
                    return null;
            }
        }
        /// <summary>
        /// Returns Font_Chars_Def from a newly created BaseFontContainers.
        /// </summary>
        private UInt16[] fnFontCharsInitialArray()
        {
            BaseFontContainers SBase = new BaseFontContainers();
            return SBase.Font_Chars_Def;
        }

    }
}
