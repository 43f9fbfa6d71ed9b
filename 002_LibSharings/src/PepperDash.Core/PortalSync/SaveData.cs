/*
 * Holds portal connection settings, an access token, an identifier and a debugger-wait flag. The
 * constructor gives the string settings their starting values.
 */
namespace PepperDash.Core.PortalSync
{
    public class SaveData
    {

        public string PortalUrlBase { get; set; }
        public string AccessToken { get; set; }
        public string Uuid { get; set; }
        public bool WaitForDebuggerOnStart { get; set; }

        public SaveData()
        {
            PortalUrlBase = "https://portal-dev.cloud.example";
            AccessToken = "";
            Uuid = "";
        }

    }
}
