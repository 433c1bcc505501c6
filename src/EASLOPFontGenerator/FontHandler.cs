namespace EASLOPFontGenerator
{
    using System.Collections.Generic;
    using EASLOPFontGenerator.FontHandling;
    using EASLOPFontGenerator.LOPIdentification;
    using EASLOPFontGenerator.XPUploading;
    /// <summary>
    /// EAS LOP font generator entry point. 
    /// Its function is to call the component programs responsible for font extraction, generation, patching and uploading.
    /// </summary>
    public class FontHandler
    {
        /// <summary>
        /// Wrapper method for the EASLOPFontGenerator used to extract the LOP language from the given configuration file.
        /// </summary>
        /// <param name="sPraxisConfigLoc">Path to the configuration file.</param>
        /// <returns>A linked list containing the language data as a sequence of unicode characters, in hexadecimal notation, separated by a whitespace.</returns>
        public LinkedList<char> LOPLanguagExtraction(string sPraxisConfigLoc)
        {
            // Each call builds a fresh extractor, so no state carries over between extractions.
            DBAltFontExtraction dbAltFontExtraction = new DBAltFontExtraction();
            return dbAltFontExtraction.fnLOPLanguageExtraction(sPraxisConfigLoc);
        }

        /// <summary>
        /// Wrapper method for the EASLOPFontGenerator that creates a compare operation on the given linked list agains the last known linked list.
        /// </summary>
        /// <param name="llListToSearch">Reference to the linked list to compare</param>
        /// <param name="sOutPutDir">Output directory of the LP file to be compared.</param>
        /// <returns>Signal of 1 if both linked lists are duplicates, 0 if no resource file is found, -1 if arguments are invalid, -2 if linked lists are not duplicates</returns>
        public int IsDuplicateList(ref LinkedList<char> llListToSearch, string sOutPutDir)
        {
            // The compare runs against the file last written to the output directory, so the
            // signal depends on what a previous run left there.
            FontChecking fnObj = new FontChecking();
            return fnObj.fnIsDuplicateList(ref llListToSearch, sOutPutDir);
        }

        /// <summary>
        /// Wrapper method for the EASLOPFontGen method responsible for generation of font lop file.
        /// </summary>
        /// <param name="SInfo">Reference to a struct of type SFontGenerationInfo which stores data about the font to be generated.</param>
        public void FontGenerator(ref SFontGenerationInfo SInfo)
        {
            // The generator takes the info struct by reference and may write results back into it
            // for the caller.
            EASLOPFontGen easLOPFontGen = new EASLOPFontGen();
            easLOPFontGen.FontGeneration(ref SInfo);
        }

        /// <summary>
        /// Wrapper method for XPIdentifier's XP identification system.
        /// </summary>
        /// <param name="sPraxisConfigLoc">Path to the configuration file.</param>
        /// <returns>Linked List containing the IP addresses of the XPs that have a Local Operator Panel enabled, and have both uselargefonts and usealtlang as true.</returns>
        public LinkedList<string> IdentifyXPs(string sPraxisConfigLoc)
        {
            // An empty list comes back when the database cannot be opened or read, so callers
            // cannot tell a failure from a site with no matching panels.
            XPIdentifier xPIdentifier = new XPIdentifier();
            return xPIdentifier.fnIdentifyXPs(sPraxisConfigLoc);

        }

        /// <summary>
        /// Wrapper method for the CRCFileHandler class' method that patches the initial four bytes on the start of a given file
        /// with the CRC checksum of its remaining bytes.
        /// </summary>
        /// <param name="sFileLoc">Path to the file to be patched.</param>
        /// <returns>0 if unsuccessful, 1 if successful.</returns>
        public int PatchLPFile(string sFileLoc)
        {
            // Patch the file only after generation is complete, since the checksum covers every
            // byte after the first four and any later write would make it stale.
            CRCFileHandler crcFileHandler = new CRCFileHandler();
            return crcFileHandler.fnUpdateBinCRC(sFileLoc);
        }

        /// <summary>
        /// Wrapper method for the XPUploader's upload method that uploads a given binary file to all XPs within a given list.
        /// </summary>
        /// <param name="llXPList">List containing the IP addresses of the XPs that are to undergo an upload.</param>
        /// <param name="sLPFileLoc">Path to the binary file that is to be uploaded.</param>
        /// <returns>0 if the list is empty, 1 otherwise.</returns>
        public int UpLoadLPFiles(ref LinkedList<string> llXPList, string sLPFileLoc)
        {
            // This blocks until every panel's upload thread has signalled, so it returns only
            // after all resets and transfers have ended.
            XPUploader xPUploader = new XPUploader();
            return xPUploader.LPUpload(ref llXPList, sLPFileLoc);
        }
    }
}
