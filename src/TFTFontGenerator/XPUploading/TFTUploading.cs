using System;
using System.Collections.Generic;
using System.Threading;
using Network;
using System.Net.NetworkInformation;

namespace TFTFontGenerator.XPUploading
{
    /// <summary>
    /// Uploads one file to every listed address in parallel, one thread-pool item each, and returns
    /// only after all have finished.
    /// </summary>
    class XPUploader
    {
        internal int LPUpload(ref LinkedList<string> llXPList, string sLPFileLoc)
        {
            // success flag
            int iSuccess = 0;

            // Acutal guard safeties
            if (llXPList.Count == 0)
            {
                Console.WriteLine("Could not continue: XPList is an empty list.");
                return iSuccess;
            }
                
            string[] sListCopy = new string[llXPList.Count];
            llXPList.CopyTo(sListCopy, 0);
            // Returns 1 once all are done, whatever each upload's result was; results stay on the
            // workers and are not collected.
            int iNumXPs = llXPList.Count;
            

            ManualResetEvent[] manualEvents = new ManualResetEvent[iNumXPs];
            XPParallelUpload[] xpUploader = new XPParallelUpload[iNumXPs];

            // Parallel Upload Logic
            Console.WriteLine("Uploading {0} XPs...", iNumXPs);
            for (int uiIndex = 0; uiIndex < iNumXPs; uiIndex++)
            {
                manualEvents[uiIndex] = new ManualResetEvent(false);
                XPParallelUpload tempPU = new XPParallelUpload(sListCopy[uiIndex], sLPFileLoc, manualEvents[uiIndex]);
                xpUploader[uiIndex] = tempPU;
                ThreadPool.QueueUserWorkItem(tempPU.ThreadPoolCallback, uiIndex);

            }

            // Wait for all Uploads to close
            foreach (var ev in manualEvents)
            {
                ev.WaitOne();
                ev.Close();
            }

            return 1;
        }
    }
    // Class handling parallel uploading
    class XPParallelUpload
    {
        // Global Shared Parameter -- No need for reinstantiation
        private static string sLPFileLoc;

        // Instance-related parameters
        private string XPIP;
        private Int32 iUploadResult;
        private ManualResetEvent _doneEvent;

        private static String sXPRemoteFile = "lp-tft-cjk.bin";

        internal XPParallelUpload(string sXPIPArg, string sFileLoc, ManualResetEvent mreDoneEvent)
        {
            XPIP = sXPIPArg;
            _doneEvent = mreDoneEvent;
            sLPFileLoc = sFileLoc;
        }

        // Wrapper for UploadFileToXP
        internal void ThreadPoolCallback(Object threadContext)
        {
            int threadIdx = (int)threadContext;
            // Writeline about to confirm process is executing
            Console.WriteLine("Upload {0} started...", threadIdx + 1);
            try
            {
                iUploadResult = UploadFileToXP(XPIP);
                Console.WriteLine("Upload {0} finished", threadIdx + 1);
            }
            finally
            {
                // Must run even on failure; otherwise LPUpload waits forever for this event.
                _doneEvent.Set();
            }
        }

        // Actually tries to upload the file
        internal Int32 UploadFileToXP(string sXPIPAddress)
        {

            // This lists the tries for a pinger
            int iStableXPWaitTries = 90;
            int iRetriesDefault = 2;
            Int32 iPingableResult = 0;

            // Up to 10 rounds of 2 pings (20 attempts) before giving up.
            for(int iRetriesCnt = 0; iRetriesCnt < 10 && iPingableResult == 0 ; iRetriesCnt++)
            {
                iPingableResult = XPPinger(sXPIPAddress, iRetriesDefault);
            }

            // try TFTP, catch error on failure
            if (iPingableResult == 1)
            {
                // Reset XP
                PraxisUDP PsReset = new PraxisUDP();
                // After the reset, a few pings let the unit go down; then up to 90 rounds of 2
                // pings wait for it to answer again.
                PsReset.fResetXProcessor(sXPIPAddress, 2);

                for (int iFilReqMax = 0; iFilReqMax < 2; iFilReqMax++)
                {
                    iPingableResult = XPPinger(sXPIPAddress, 1);
                }

                iPingableResult = 0;
                // double check that we can actually ping
                for (int iResponseCheck = 0; iResponseCheck < iStableXPWaitTries && iPingableResult == 0; iResponseCheck++)
                {
                    iPingableResult = XPPinger(sXPIPAddress, iRetriesDefault);
                }

                if (iPingableResult == 1)
                {
                    // Add a sleep for 15 seconds. BECAUSE SOMETIMES THE PROCESS NEEDS MORE TIME
                    System.Threading.Thread.Sleep(15000);

                    XPPinger(sXPIPAddress, 6);

                    TFTPClient XPTftpCli = new TFTPClient(sXPIPAddress);

                    try
                    {
                        // TFTP put with 512-byte blocks to the fixed remote name lp-tft-cjk.bin.
                        XPTftpCli.Put(sXPRemoteFile, sLPFileLoc, 512);
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error in TFTP attempt.\n{0}", e.Message);

                        return 0;
                    }

                    // Reset upon finalization -- Required so files get copied.
                    // CRITICAL -- THIS SHOULD **ALWAYS** BE THE LAST THING DONE
                    PsReset.fResetXProcessor(sXPIPAddress, 1);
                }
            }
            else
            {
                Console.WriteLine("Could not upload LP file: XP at {0} could not be found", sXPIPAddress);
            }
            // Returns 0 when the unit never answers after the reset, or cannot be found at all.
            return iPingableResult;
        }

        // Auxiliar pinger
        private Int32 XPPinger(string sIPAddress, Int32 iTries)
        {
            // Each ping sends a 500 ms timeout; send errors count as a failed attempt.
            int iTimeToWait = 500;            
            Ping pingXP = new Ping();
            PingReply pingR = null;
            for (int iIndex = 0; iIndex < iTries; iIndex++)
            {
                try
                {
                     pingR = pingXP.Send(sIPAddress, iTimeToWait);
                }
                catch
                {
                    // Do nothing
                }

                if (pingR != null && pingR.Status == IPStatus.Success)
                {
                    pingXP.Dispose();
                    return 1;
                }
            }
            pingXP.Dispose();
            return 0;
        }
    }
}
