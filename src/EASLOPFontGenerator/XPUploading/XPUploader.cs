namespace EASLOPFontGenerator.XPUploading
{
    using System;
    using System.Collections.Generic;
    using Network;
    using System.Net.NetworkInformation;
    using System.Threading;
    /// <summary>
    /// Class responsible for uploading a file to all XPs within a given list using TFTP.
    /// </summary>
    internal class XPUploader
    {
        /// <summary>
        /// Instance method that uploads a given binary file to all XPs within a given list.
        /// </summary>
        /// <param name="llXPList">List containing the IP addresses of the XPs that are to undergo an upload.</param>
        /// <param name="sLPFileLoc">Path to the binary file that is to be uploaded.</param>
        /// <returns>0 if the list is empty, 1 otherwise.</returns>
        internal int LPUpload(ref LinkedList<string> llXPList, string sLPFileLoc)
        {
            int iReturnVal = 0;
            // With no panels, no events or threads are created, and 0 tells the caller that
            // nothing was attempted.
            if (llXPList.Count == 0)
            {
                Console.WriteLine("Could not continue: XPList is an empty list.");
                return iReturnVal;
            }

            // The list is copied to an array so each work item can take its address by index.
            string[] sIPList = new string[llXPList.Count];
            llXPList.CopyTo(sIPList, 0);
            int iNumXPs = llXPList.Count;

            ManualResetEvent[] doneEvents = new ManualResetEvent[iNumXPs];
            XPParallelUpload[] upBlocks = new XPParallelUpload[iNumXPs];

            Console.WriteLine("Uploading {0} XPs...", iNumXPs);

            for (int iStartedThreads = 0; iStartedThreads < iNumXPs; iStartedThreads++)
            {
                doneEvents[iStartedThreads] = new ManualResetEvent(false);
                XPParallelUpload upInit = new XPParallelUpload(sIPList[iStartedThreads], sLPFileLoc, doneEvents[iStartedThreads]);
                upBlocks[iStartedThreads] = upInit;
                // The index is passed only for numbering the console messages, shown from 1.
                ThreadPool.QueueUserWorkItem(new WaitCallback(upInit.ThreadPoolCallback), iStartedThreads);
            }

            // Waiting on each event in turn still waits for all of them, whatever order they
            // finish in. Every callback sets its event, even when the upload throws.
            foreach (ManualResetEvent sDoneEvent in doneEvents)
            { sDoneEvent.WaitOne(); sDoneEvent.Close(); }

            return 1;
        }
    }
    /// <summary>
    /// Helper class of XPUploader that allows for the parallel upload of a lop file to an XP.
    /// </summary>
    internal class XPParallelUpload
    {
        /// <summary>
        /// This field is static and shared by every instance, so all uploads in one run use the
        /// path from the most recently built instance.
        /// </summary>
        private static string sLPFileLoc;
        private string XPIP;
        private int iUploadResult;
        private ManualResetEvent _doneEvent;
        /// <summary>
        /// Every panel receives the file under this same remote name.
        /// </summary>
        private static string sXPRemoteFile = "lp-eas-lop.bin";

        /// <summary>
        /// Constructor for the XPParallelUpload class.
        /// The ManualResetEvent object allows for this method to emit a signal when done, essential for threading.
        /// </summary>
        /// <param name="sXPIPArg">IP Address of the remote XP, in "192.168.1.x" format.</param>
        /// <param name="sFileLoc">Path of the lp file to be uploaded.</param>
        /// <param name="mreDoneEvent">A ManualResetEvent object.</param>
        internal XPParallelUpload(string sXPIPArg, string sFileLoc, ManualResetEvent mreDoneEvent)
        {
            XPIP = sXPIPArg;
            _doneEvent = mreDoneEvent;
            sLPFileLoc = sFileLoc;
        }

        /// <summary>
        /// Callback method that begins the TFTP upload process.
        /// </summary>
        /// <param name="threadContext">The index of the upload handled by this particular thread.</param>
        internal void ThreadPoolCallback(Object threadContext)
        {
            int threadIndex = (int)threadContext;
            Console.WriteLine("Upload {0} started...", threadIndex + 1);
            try
            {
                // The result is stored but not returned; each panel's outcome appears only on the
                // console.
                iUploadResult = UploadFileToXP(XPIP);
                Console.WriteLine("Upload {0} finished", threadIndex + 1);
            }
            finally
            {
                // Setting the event last means the waiting uploader cannot return while this thread
                // is still writing output; it is set even when the upload throws.
                _doneEvent.Set();
            }
        }

        /// <summary>
        /// Method responsible for uploading a binary file to an XP from a given folder using TFTP.
        /// </summary>
        /// <param name="sXPIPAddress">IP Address of the remote XP, in "192.168.1.x" format.</param>
        /// <returns>Execution signal 1 if the file was sent, 0 otherwise.</returns>
        internal int UploadFileToXP(string sXPIPAddress)
        {
            int itraverseVar;
            int iXPPingResult;
            int iStableXPWaitTries = 60; /* Tries needed to ensure that the XP is up after a controlled reset. */
            int iXPPingTries = 2; /* 2 tries of pinging the XP to ensure it is active. */
            iXPPingResult = 0;
            // Up to 10 rounds of 2 pings with a 500 ms timeout give roughly 10 seconds for the
            // panel to answer before it counts as absent.
            for (itraverseVar = 0; itraverseVar < 10 && iXPPingResult == 0; itraverseVar++)
            {
                iXPPingResult = XPPinger(sXPIPAddress, iXPPingTries);
            }
            if (iXPPingResult == 1)
            {
                PraxisUDP praxisUDP = new PraxisUDP(); // Used for restarting the XProcessor. 

                praxisUDP.fResetXProcessor(sXPIPAddress, 2); // Performing a controlled reset of the XProcessor.

                // These two single pings act as a delay so the panel has time to start resetting
                // and is not caught as still up before it goes down.
                for (itraverseVar = 0; itraverseVar < 2; itraverseVar++)
                {
                    iXPPingResult = XPPinger(sXPIPAddress, 1); // Necessitating a delayed IP Ping to cause controlled execution of the source code during parallelism.
                }

                iXPPingResult = 0;

                // Up to 60 rounds of 2 pings allow about a minute for the panel to come back after
                // the reset.
                for (itraverseVar = 0; itraverseVar < iStableXPWaitTries && iXPPingResult == 0; itraverseVar++)
                    iXPPingResult = XPPinger(sXPIPAddress, iXPPingTries); // To check if the XP is back up.
                // If the panel never returns, no upload happens and the method returns 0.
                if (iXPPingResult == 1)
                {
                    TFTPClient tftpClient = new TFTPClient(sXPIPAddress);

                    try
                    {
                        // The file is sent in 512-byte blocks, the standard TFTP block size.
                        tftpClient.Put(sXPRemoteFile, sLPFileLoc, 512); // Loading .lp file to XP.
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine("Error in TFTP attempt.\n{0}", e.Message);
                        return 0;
                    }

                    // The second reset uses a different mode value from the one before the upload.
                    praxisUDP.fResetXProcessor(sXPIPAddress, 1); // Performing a controlled reset of the XProcessor after the upload.
                }
            }
            else
            {
                Console.WriteLine("Could not upload LP file: XP at {0} could not be found", sXPIPAddress);
            }
            return iXPPingResult;
        }

        /// <summary>
        /// Method that pings the XPs to ensure they exist on the network.
        /// </summary>
        /// <param name="sIPAddress">IP Address of the remote XP, in "192.168.1.x" format.</param>
        /// <param name="iTries">Number of times ping attempt needs to be made.</param>
        /// <returns>Execution signal 1 if successful, 0 if not.</returns>
        private int XPPinger(string sIPAddress, int iTries)
        {
            // The timeout is in milliseconds.
            int iTimeToWait = 500;
            int iTraverseVariable;
            Ping feedbackPing = new Ping();
            PingReply feedbackReply = null;

            for (iTraverseVariable = 0; iTraverseVariable < iTries; iTraverseVariable++)
            {
                try
                {
                    // A ping that throws leaves the previous reply in place, so the status check
                    // below sees either that reply or null.
                    feedbackReply = feedbackPing.Send(sIPAddress, iTimeToWait);
                }
                catch
                {
                }
                if (feedbackReply != null && feedbackReply.Status == IPStatus.Success)
                {
                    feedbackPing.Dispose();
                    return 1;
                }
            }
            feedbackPing.Dispose();
            return 0;
        }
    }
}
