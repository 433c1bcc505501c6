using System;
using System.IO;
using System.Drawing;
using System.Collections.Generic;
using EASLOPFontGenerator.FontHandling;

namespace EASLOPFontGenerator 
{
    /// <summary>
    /// Turns the sorted character list into a debug bitmap, the panel LP binary and a list of the
    /// characters that were generated.
    /// </summary>
    class EASLOPFontGen
    {
        internal void FontGeneration(ref SFontGenerationInfo SInfo)
        {
            SFontGenerationInfo SExcludedInfo;
            LinkedList<System.Char> llCharGeneratingList = new LinkedList<Char>();
            LinkedList<System.Char> llCharExcludingList = new LinkedList<Char>();
            String sOutputPath = SInfo.sOutputDir + @"CJKEAS\Generated\";
            String sOutputDirDebug = SInfo.sOutputDir + @"CJKEAS\Debug\";
            String sOutputDirExcluded = SInfo.sOutputDir + @"CJKEAS\Excluded\";
            // Only the first 1000 characters go into the LP file; the rest are drawn into a bitmap
            // in the Excluded folder and not written to the binary.
            if (SInfo.llCharacterList.Count > 1000)
            {
                Console.WriteLine("List of CJK characters to generate exceeds limit of 1000.");
                Console.WriteLine("Generating first 1000 characters and file of excluded glyphs.");
                LinkedListNode<char> llnCounter = SInfo.llCharacterList.First;
                for(int i = 0;i < 1000; i++)
                {
                    llCharGeneratingList.AddLast(llnCounter.Value);
                    llnCounter = llnCounter.Next;
                }
                // The loop runs Count-1000 times starting at node 1000, so llnCounter is never
                // read past the end.
                for(int j = 0; j < (SInfo.llCharacterList.Count - 1000); j++)
                {
                    llCharExcludingList.AddLast(llnCounter.Value);
                    llnCounter = llnCounter.Next;
                }
                SExcludedInfo = SInfo;
                SExcludedInfo.llCharacterList = llCharExcludingList;
                SExcludedInfo.sOutputDir = sOutputDirExcluded;
                fnGenerateBitmapFile(ref SExcludedInfo);
            }
            SFontGenerationInfo SFontGenInfo = SInfo;
            // With 1000 or fewer characters this list stays empty, and the full input list is used
            // as it is.
            if (llCharGeneratingList.Count > 0)
            {
                SFontGenInfo.llCharacterList = llCharGeneratingList;
            }
            SFontGenInfo.sOutputDir = sOutputPath;
            fnGenerateBitmapFile(ref SFontGenInfo);
            fnGenerateBinFile(ref SFontGenInfo);
            SFontGenInfo.sOutputDir = sOutputDirDebug;
            // Writes the characters that were actually generated, so later duplicate checks
            // compare against what the LP file contains.
            fnGenExistingList(ref SFontGenInfo);
            return;
        }

        /// <summary>
        /// Generates a Bitmap file containing the embedded EAS LOP font.
        /// 
        /// @param SInfo - The parameters to use to generate the output.
        /// </summary>
        void fnGenerateBitmapFile(ref SFontGenerationInfo SInfo)
        {
            // The grid is 16 cells wide, and each cell is the glyph plus a 1-pixel red frame on
            // each side.
            int iNumChars = SInfo.llCharacterList.Count;
            int iFontSize = SInfo.iFontSize;

            // Font constructor options: http://msdn.microsoft.com/en-us/library/7e39x2d9(v=vs.110).aspx
            // Whole purpose of this statement is to give us a base unit of 1 pixel. Which is achieved
            // with the parameter GraphicsUnit.Pixel, arg 3 of 3.
            Font font = new Font(
                SInfo.sFontName,
                iFontSize,
                GraphicsUnit.Pixel
            );

            int iCharWidth = SInfo.iCharWidthPixels;
            int iCharHeight = SInfo.iCharHeightPixels;

            // The file name is rebuilt the same way in fnGenerateBinFile, which reads this bitmap
            // back in.
            String sBitmapFile = String.Format( "Font_{0}_{1}_{2}.bmp", SInfo.sFontName, SInfo.iCharHeightPixels, SInfo.iCharWidthPixels );
            String sDestPath = Path.Combine( SInfo.sOutputDir, sBitmapFile );

            try
            {
                if (!Directory.Exists(SInfo.sOutputDir)) {
                    Directory.CreateDirectory(SInfo.sOutputDir);
                }
            }
            catch
            {
                Console.Write("Error: Directory could not be created or is non accessable");
                font.Dispose();
                return;
            }

            // Rows are rounded up: 17 characters of 16 pixels give 2 rows of 18 pixels, so 36
            // pixels high and 288 wide.
            int iMaxHeight = ( ( iNumChars + 16 - 1 ) / 16 ) * ( iCharHeight + 2 );
            int iMaxWidth = 16 * ( iCharWidth + 2 );

            StringFormat sfTextFormatting = new StringFormat();

            // We do not want any bounding using for clipping
            sfTextFormatting.FormatFlags = StringFormatFlags.NoClip;

            //Setup defaults used to put each character on a 1:1
            sfTextFormatting.Alignment = StringAlignment.Center;
            sfTextFormatting.LineAlignment = StringAlignment.Center;
            // Single-bit rendering keeps every glyph pixel fully on or off, so the binary stage
            // can test only alpha.
            sfTextFormatting.SetMeasurableCharacterRanges( new[] { new CharacterRange( 0, 1 ) } );

            //
            // Bitmap library in .NET produces fuzzy bitmaps because antialiasing
            // TextRenderingHint.ClearTypeGridFit doesn't work either
            //
            System.Drawing.Text.TextRenderingHint trHint = System.Drawing.Text.TextRenderingHint.SingleBitPerPixelGridFit;

            using (Bitmap bitmap = new Bitmap(iMaxWidth, iMaxHeight))
            {
                using (Graphics graphics = Graphics.FromImage(bitmap))
                {
                    int iPosX = 0;
                    int iPosY = 0;

                    graphics.TextRenderingHint = trHint;
                    graphics.PageUnit = GraphicsUnit.Pixel;

                    LinkedListNode<Char> llnEachCharNode = SInfo.llCharacterList.First;
                    // For each char in a CJK list of unicode characters.
                    for(int i = 0; i < SInfo.llCharacterList.Count; i++)
                    {
                        Char s_Char = llnEachCharNode.Value;

                        //Color code the index the character is being written in ARGB
                        int iIntColor = s_Char;
                        // The character code is stored in the marker pixel below each cell: the
                        // high byte goes to green and the low byte to blue, and red is always 0
                        // for UTF-16 values.
                        Color color = Color.FromArgb(iIntColor >> 16, iIntColor >> 8, iIntColor & 0xFF);

                        //Build a string out of the unicode character
                        String sChar = string.Format("{0}", s_Char);

                        //Draw a box around the character
                        graphics.DrawRectangle(Pens.Red, iPosX, iPosY, iCharWidth + 1, iCharHeight + 1);

                        //Draw the string
                        Color textColor = Color.Black;
                        // The glyph is drawn into the cell interior, the rows that the binary
                        // stage reads.
                        Rectangle rect = new Rectangle(iPosX + 1, iPosY + 1, iCharWidth, iCharHeight);
                        SolidBrush sbText = new SolidBrush( textColor );
                        graphics.DrawString( sChar, font, sbText, rect, sfTextFormatting );

                        //Draw a color coded pixel under the character denoting the LCD coordinates location
                        SolidBrush sbColor = new SolidBrush(color);
                        graphics.FillRectangle(sbColor, iPosX + 1, iPosY + iCharHeight + 1, 1, 1);
                        sbText.Dispose();
                        sbColor.Dispose();

                        iPosX += iCharWidth + 2;

                        // Wraps after 16 cells, since iMaxWidth is exactly 16 cell widths.
                        if (iPosX >= bitmap.Width)
                        {
                            iPosX = 0;
                            iPosY += iCharHeight + 2;
                        }
                        llnEachCharNode = llnEachCharNode.Next;
                    }

                    graphics.Flush();
                    bitmap.Save(sDestPath.Replace('\\', Path.DirectorySeparatorChar));
                    bitmap.Dispose();
                }
            }
            sfTextFormatting.Dispose();
            font.Dispose();

            return;
        }

        /// <summary>
        /// Generates a EAS LOP Font binary file from the generated bitmap font file.
        /// </summary>
        /// <param name="SInfo">The parameters to use to generate the output.</param>
        void fnGenerateBinFile(ref SFontGenerationInfo SInfo)
        {
            //
            // Initialize variables using SInfo into local variables.
            //
            String sFontName = SInfo.sFontName;
            String sOutputDir = SInfo.sOutputDir;
            int iCharHeight = SInfo.iCharHeightPixels;
            int iCharWidth = SInfo.iCharWidthPixels;

            String sFontFile = String.Format( "Font_{0}_{1}_{2}.bmp", sFontName, iCharHeight, iCharWidth );
            //Build the expected full bitmap font file path
            String sBitmapFontFile = Path.Combine(sOutputDir, sFontFile);

            Bitmap bitMap;
            int iBitMapHeight;
            try
            {
                bitMap = (Bitmap)Bitmap.FromFile(sBitmapFontFile.Replace('\\', Path.DirectorySeparatorChar));
                iBitMapHeight = bitMap.Height;
            }
            catch
            {
                Console.WriteLine("Error: Bitmap font file does not exist or could not be accessed.");
                return;
            }

            //Build the full path of the source file
            String sSourceFile = "lp-lcd-base.bin";
            // The base file lp-lcd-base.bin is read from the folder above Generated, which is
            // CJKEAS.
            String sSourcePath = Path.Combine(SInfo.sOutputDir + @"..\", sSourceFile);
            FileStream fsSource;
            try
            {
                fsSource = new FileStream(sSourcePath, FileMode.Open);
            }
            catch
            {
                Console.WriteLine("Error: fnGenerateBinFile could not find or access base file.");
                bitMap.Dispose();
                return;
            }
            //Read the input file into a memory buffer
            BinaryReader brSourceLoader = new BinaryReader( fsSource );
            Byte[] baData = new Byte[brSourceLoader.BaseStream.Length];
            brSourceLoader.Read(baData, 0, (int)brSourceLoader.BaseStream.Length);
            brSourceLoader.Close();

            //Build the full path of the output file
            String sOutFile = "lp-lcd-cjk.bin";
            String sDestinationPath = Path.Combine(sOutputDir, sOutFile);
            FileStream fsDest;
            try
            {
                if (!Directory.Exists(sOutputDir))
                {
                    Directory.CreateDirectory(sOutputDir);
                }
                fsDest = new FileStream(sDestinationPath, FileMode.Create);
            }
            catch
            {
                Console.WriteLine("Error: fnGenerateBinFile could not create or access write directory.");
                bitMap.Dispose();
                return;
            }

            int iPosX = 0;
            int iPosY = 0;
            //Add 2 because 2 pixel boarder between all data elements
            int iIncX = iCharWidth + 2;
            int iIncY = iCharHeight + 2;
            //Divide the bitmap height by the step size to find out
            //how many rows of characters we're going to read
            int iDataStep = iBitMapHeight / iIncY;

            //Generate new binary format
            using (BinaryWriter writer = new BinaryWriter(fsDest))
            {
                //Write the base file contents
                writer.Write(baData);
                //Write the base 16 pixel font
                EASBaseFontContainers PraxisEASFonts = new EASBaseFontContainers();
                // Output layout: the base file, then the built-in 16-pixel font, then one record
                // per character.
                writer.Write(PraxisEASFonts.Font_16, 0, PraxisEASFonts.Font_16.Length);
                for (int i = 0; i < iDataStep; i++)
                {
                    for (int j = 0; j < 16; j++)
                    {
                        //Read the key pixel (first in the row)
                        Color iCCompVal = bitMap.GetPixel(1, 1);

                        //Read the color coded index pixel below the character
                        Color color = bitMap.GetPixel(iPosX + 1, iPosY + (iCharHeight + 1));
                        // Blue holds the low byte of the character code and green the high byte.
                        byte bBlue = color.B; //LSB
                        byte bGreen = color.G; //MSB

                        //If we're past the end of the string pad in blanks
                        if (bBlue == 0x00 && bGreen == 0x00)
                        {
                            iPosX += iIncX;
                        }
                        else
                        {
                            //Write 2 byte color index
                            writer.Write(bBlue); //LSB
                            writer.Write(bGreen); //MSB

                            int iInlineBitCount = 0; //Mod 8 counter
                            byte bAccum = 0; //8-bit accumulator piped into our data stream
                            // Record layout: 2 bytes of code, then for a 16x16 glyph 32 bytes, the
                            // top 8 rows of each column first and then the bottom 8.
                            for (int byColIdx = 0; byColIdx < (iCharWidth * 2); byColIdx++)
                            {
                                for (int byBitIdx = 0; byBitIdx < (iCharHeight / 2); byBitIdx++)
                                {
                                    //Each column is read in two halves, the upper half
                                    //first and the lower half after all columns are done
                                    iCCompVal = bitMap.GetPixel(iPosX + 1 + (byColIdx % iCharWidth),
                                        iPosY + 1 + byBitIdx
                                        + (iCharHeight / 2) * (byColIdx / iCharWidth)
                                        );

                                    //When we capture a pixel of a character 
                                    //set the bit corresponding to that row to a one in the accumulator
                                    if (iCCompVal.A != 0)
                                    {
                                        // Frame and background pixels also have nonzero alpha, so
                                        // every pixel of a cell sets a bit unless it is
                                        // transparent.
                                        bAccum |= (byte)(1 << iInlineBitCount);
                                    }

                                    ++iInlineBitCount;
                                    if (iInlineBitCount >= 8)
                                    {
                                        writer.Write(bAccum);
                                        iInlineBitCount = 0;
                                        bAccum = 0;
                                    }
                                }
                            }

                            //If there's any overflow in the accumulator
                            if (iInlineBitCount > 0)
                            {
                                writer.Write(bAccum);
                                iInlineBitCount = 0;
                            }

                            bAccum = 0;

                            // Resets x at the row end, so all 16 cells in a row are read before
                            // iPosY moves to the next row.
                            if (iPosX + iIncX >= bitMap.Width)
                            {
                                iPosX = 0;
                            }
                            else
                            {
                                //keep track of the physical position of what we're reading
                                //in our bitmap
                                iPosX += iIncX;
                            }
                        }
                    }
                    iPosY += iIncY;
                }
                writer.Flush();
                //Close the bitmap file since we're finally done
                bitMap.Dispose();
            } //by here LCD bin file should be generated
        }

        /// <summary>
        /// Writes each character as a little-endian UInt16 in list order; the duplicate check
        /// compares against this file.
        /// </summary>
        public void fnGenExistingList(ref SFontGenerationInfo SInfo)
        {
            //Build the full path of the output file
            String sOutputDir = SInfo.sOutputDir;
            String sOutFile = @"ExistingList.bin";
            String sDestinationPath = Path.Combine(sOutputDir, sOutFile);

            FileStream fsDest;
            try
            {
                if (!Directory.Exists(sOutputDir))
                {
                    Directory.CreateDirectory(sOutputDir);
                }
                fsDest = new FileStream(sDestinationPath, FileMode.Create);
            }
            catch
            {
                Console.WriteLine("Error: fnGenExistingList could not access or create directory or file");
                return;
            }
            using (BinaryWriter writer = new BinaryWriter(fsDest))
            {
                LinkedListNode<Char> llnCounterNode = SInfo.llCharacterList.First;
                for(int i = 0; i < SInfo.llCharacterList.Count; i++)
                {
                    UInt16 uTemp = llnCounterNode.Value;
                    writer.Write(uTemp);
                    llnCounterNode = llnCounterNode.Next;
                }
                writer.Flush();
            }
        }
    } //end class EASLOPFontGen
} //end namespace EASLOPFontGenerator
