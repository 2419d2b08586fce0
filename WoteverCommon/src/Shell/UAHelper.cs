namespace WoteverCommon.Shell
{
    public static class UAHelper
    {
        /// <summary>
        /// Starts an installed store application by its application id, through the shell's apps folder.
        /// </summary>
        public static void RunApplication(string storeAppId) => SystemUtility.ExecuteProcessUnElevated("explorer.exe", @"shell:AppsFolder\" + storeAppId, null);
    }
}
