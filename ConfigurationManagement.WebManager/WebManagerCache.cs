/*
 * Holds the one ServerManager that Management shares process-wide; it adds no locking or lifetime
 * handling of its own.
 */
using Microsoft.Web.Administration;
namespace ConfigurationManagement.WebManager
{
    public static class WebManagerCache
    {
        private static ServerManager _serverManager;

        public static ServerManager ServerManager
        {
            get { return WebManagerCache._serverManager; }
            set { WebManagerCache._serverManager = value; }
        }
    }
}
