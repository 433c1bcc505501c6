using System;
using System.Reflection;
using CJKEAS_Support_Plugin;
using CJK_TFT_Plugin;

namespace PluginHost
{
    /// <summary>
    /// Does the host program's part, and no more: creates the plug-in named on the command line,
    /// calls one of its entry points with the installation folder and prints what it returned.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string[] sEntryPoints = { "DynamicLPGen", "ForceLPGenAndUpload", "ForceGenOnly", "UploadOnly" };
            if (args.Length != 3 || (args[0] != "eas" && args[0] != "tft") || Array.IndexOf(sEntryPoints, args[1]) < 0)
            {
                Console.WriteLine("Usage: PluginHost <eas|tft> <DynamicLPGen|ForceLPGenAndUpload|ForceGenOnly|UploadOnly> <installation folder>");
                return 2;
            }
            object oPlugin = args[0] == "eas" ? (object)new CJKEASPlugin() : new CJKTFTPlugin();
            MethodInfo miEntryPoint = oPlugin.GetType().GetMethod(args[1]);
            int iReturned = (int)miEntryPoint.Invoke(oPlugin, new object[] { args[2] });
            Console.WriteLine("{0} returned {1}", args[1], iReturned);
            return 0;
        }
    }
}
