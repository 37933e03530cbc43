/*
 * Holds app-wide state as static members, shared by every page: the local database path, the
 * confirmed store and its address lines, the saved name and pin, and the service base address that
 * rewrites request addresses.
 */
namespace WelleMex
{
    using Microsoft.Maui.Devices.Sensors;

    public static class Globals
    {

        public static string dbPathApp = System.IO.Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "GI.db3");

        public static string strStore { get; set; }

        public static int storeTraps { get; set; }

        public static string cleaningID { get; set; }

        public static string username { get; set; }

        public static string pin { get; set; }
        public static string address1 { get; set; }
        public static string address2 { get; set; }

        public static Location currentLocation { get; set; }

        public static string originalTrap { get; set; }

        /// <summary>
        /// Base address of the inspection services; when empty the coded addresses are used.
        /// </summary>
        public static string apiBaseUrl { get; set; } = string.Empty;

        public static string ServiceUrl(string url) => string.IsNullOrEmpty(apiBaseUrl) ? url : apiBaseUrl.TrimEnd('/') + new Uri(url).PathAndQuery;
    }
}
