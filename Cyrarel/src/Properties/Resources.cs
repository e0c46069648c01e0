/*
 * Gives typed access to named strings and bitmaps in the assembly's Resources resource set. Each
 * property looks up its entry through one shared ResourceManager, which is created on first use.
 */
using System.Drawing;
using System.Resources;

namespace Cyrarel.Properties
{
    /// <summary>
    /// Strongly typed access to the strings and images in Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceManager;

        /// <summary>
        /// Built on first use and then kept. The base name must match the embedded resource, or
        /// every lookup throws MissingManifestResourceException.
        /// </summary>
        internal static ResourceManager ResourceManager =>
            resourceManager ?? (resourceManager = new ResourceManager("Cyrarel.Properties.Resources", typeof(Resources).Assembly));

        /// <summary>
        /// Matches an IPv4 address, such as 192.168.1.1.
        /// </summary>
        internal static string IPRegex => ResourceManager.GetString("IPRegex");
        internal static string OfflineWarning => ResourceManager.GetString("OfflineWarning");
        internal static string WiFiConnectedWarning => ResourceManager.GetString("WiFiConnectedWarning");

        /// <summary>
        /// A name with no entry makes GetObject return null, and the cast passes that null through.
        /// WizardPage then adds no picture and starts its text at x 15.
        /// </summary>
        internal static Bitmap Network_72x => (Bitmap)ResourceManager.GetObject("Network_72x");
        internal static Bitmap running => (Bitmap)ResourceManager.GetObject("running");
        internal static Bitmap Process_72x => (Bitmap)ResourceManager.GetObject("Process_72x");
        internal static Bitmap Send_72x => (Bitmap)ResourceManager.GetObject("Send_72x");
        internal static Bitmap Offline_72x => (Bitmap)ResourceManager.GetObject("Offline_72x");
        internal static Bitmap Wireless_72x => (Bitmap)ResourceManager.GetObject("Wireless_72x");
    }
}
