using Microsoft.Web.Administration;
namespace ConfigurationManagement.WebManager
{
    public static class WebManagerCache
    {
        private static ServerManager _svcMan;

        public static ServerManager ServiceManager
        {
            get { return WebManagerCache._svcMan; }
            set { WebManagerCache._svcMan = value; }
        }
    }
}
