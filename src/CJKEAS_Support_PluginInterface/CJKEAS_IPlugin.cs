/*
 * Plugin contract of two entry points, each given an installation folder path.
 */
namespace CJKEAS_Support_PluginInterface
{
    public interface CJKEAS_IPlugin
    {
        int DynamicLPGen(string sPraxisFolderLoc);
        int ForceLPGenAndUpload(string sPraxisFolderLoc);
    }
}
