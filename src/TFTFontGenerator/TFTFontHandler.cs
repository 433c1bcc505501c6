/*
 * Gathers the tool's operations behind one public class: character extraction from configuration,
 * language tables and XML, duplicate removal, font generation, unit identification, file patching
 * and upload. Each method creates a fresh helper object and forwards its arguments, so no state is
 * kept between calls. Ref lists are passed straight through for the helpers to fill or change.
 */
using System;
using System.Collections.Generic;
using TFTFontGenerator.TFTFontHandling;
using TFTFontGenerator.XPUploading;
using TFTFontGenerator.TFTIdentification;

namespace TFTFontGenerator
{
    public class TFTFontHandler
    {
        // Union all LOP-configured languages
        public LinkedList<char> LOPLanguagExtraction(string sPraxisConfigLoc)
        {
            DBTFTFontExtraction DB = new DBTFTFontExtraction();
            return DB.fnLOPLanguageExtraction(sPraxisConfigLoc);
        }
        // Union all lang-table-configured languages
        public LinkedList<char> LangTableExtraction(string fileLocation)
        {
            LangTableExtraction LE = new LangTableExtraction();
            return LE.FontExtraction(fileLocation);      
        }

        // Delete duplicates between lists
        public int IsDuplicateList ( ref LinkedList<char> llListToSearch, string sOutPutDir )
        {
            TFTFontChecking CH = new TFTFontChecking();
            // The list goes by ref so the helper can change it in place; the helper's integer
            // result is returned unchanged.
            return CH.fnIsDuplicateList(ref llListToSearch, sOutPutDir);
        }

        // Generate fonts
        public void FontGenerator ( ref SFontGenerationInfo SInfo )
        {
            TFTFontGen FG = new TFTFontGen();
            // The caller's SInfo is passed by ref, so correction values set during generation are
            // visible afterwards.
            FG.FontGeneration( ref SInfo );
        }

        // Identify XPs in config file
        public void IdentifyXPs( string sPraxisConfigLoc, ref LinkedList<Int32> llXPNumbers, ref LinkedList<string> llXPIPs )
        {
            TFTIdentifier II = new TFTIdentifier();
            II.fnIdentifyXPs(sPraxisConfigLoc, ref llXPNumbers, ref llXPIPs);
        }

        // Patch based on LP file
        public Int32 PatchLPFile( string sFileLoc )
        {
            CRCFileHandler CRCF = new CRCFileHandler();
            return CRCF.fnUpdateBinCRC(sFileLoc);
        }

        // Upload LP files
        public Int32 UpLoadLPFiles (ref LinkedList<string> llXPList, string sLPFileLoc)
        {
            XPUploader XPU = new XPUploader();
            return XPU.LPUpload(ref llXPList, sLPFileLoc);
        }


        public int XMLFontExtractor(string sPraxisFolderLoc, ref LinkedList<Int32> llXPNumbers, ref LinkedList<char> llCharList)
        {
            XMLFontExtraction fe = new XMLFontExtraction();
            fe.fnExtractXMLStrings(sPraxisFolderLoc, ref llXPNumbers, ref llCharList);
            // Returns 1 whatever the extraction did; results come back only through llXPNumbers
            // and llCharList.
            return 1;
        }
    }
}
