/*
 * CJKTFTPlugin implements this; each method returns 1 on a completed run, else 0.
 */
namespace CJK_TFT_Plugin.CJK_TFT_Plugin_Interface
{
    interface CJKTFT_IPlugin
    {
        int DynamicLPGen(string sPraxisFolderLoc);
        int ForceLPGenAndUpload(string sPraxisFolderLoc);
    }
}
