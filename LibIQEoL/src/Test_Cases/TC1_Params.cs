/*
 * Settings holder for a firmware upload step: seven file locations for firmware images and HMI ZIP
 * archives, an upload timeout that defaults to 5, and four version strings, which all start empty.
 */
namespace Lib_IQ_EoL.Test_Cases
{
    public class TC1_Params
    {
        public string FW_V1_Location = "";
        public string FW_V2_Location = "";
        public string FW_V3_Location = "";
        public string HMI_ZIP_Location = "";
        public string FW_VTIQ_V1_Location = "";
        public string FW_VTIQ_V2_Location = "";
        public string VTIQ_HMI_ZIP_Location = "";

        public int FWUpload_Timeout = 5;

        public string Vers_FW1 = "";
        public string Vers_FW2 = "";
        public string Vers_FW3 = "";
        public string Vers_HMI_ZIP = "";
    }
}
