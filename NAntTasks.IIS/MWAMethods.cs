using System;
using Fenlalio.CommonLibrary.Common;
using Microsoft.Web.Administration;

namespace NAntTasks
{
    public static class MWAMethods
    {
        public static void StartAppPool(string host, string name, string hostusername, string hostpassword)
        {
            Change(host, serverManager => StartAppPool(serverManager, name));
        }

        public static void StopAppPool(string host, string name, string hostusername, string hostpassword)
        {
            Change(host, serverManager => StopAppPool(serverManager, name));
        }

        public static void RemoveAppPool(string host, string name, string hostusername, string hostpassword)
        {
            Change(host, serverManager => RemoveAppPool(serverManager, name));
        }

        public static void RemoveApplication(string host, string websitename, string name, string hostusername, string hostpassword)
        {
            Change(host, serverManager => RemoveApplication(serverManager, websitename, name));
        }

        public static int RemoveWebSite(string host, string name, string hostusername, string hostpassword)
        {
            return ChangeAndReport(host, serverManager => RemoveWebSite(serverManager, name));
        }

        public static int RemoveFTPSite(string host, string name, string hostusername, string hostpassword)
        {
            return ChangeAndReport(host, serverManager => RemoveFTPSite(serverManager, name));
        }

        public static int CreateFTPSite(string host, string name, int port, bool anonymousAuthentication, bool basicAuthentication, string path, string apppoolname, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy, string hostusername, string hostpassword, bool replaceExisting)
        {
            return ChangeAndReport(host, serverManager => CreateFTPSite(serverManager, name, port, anonymousAuthentication, basicAuthentication, path, apppoolname, accessType, users, permissions, sslControlChannelPolicy, sslDataChannelPolicy, replaceExisting));
        }

        public static void StartAppPool(ServerManager serverManager, string name)
        {
            GetApplicationPool(serverManager, name).Start();
            serverManager.CommitChanges();
        }

        public static void StopAppPool(ServerManager serverManager, string name)
        {
            GetApplicationPool(serverManager, name).Stop();
            serverManager.CommitChanges();
        }

        public static void RemoveAppPool(ServerManager serverManager, string name)
        {
            serverManager.ApplicationPools.Remove(GetApplicationPool(serverManager, name));
            serverManager.CommitChanges();
        }

        public static void RemoveApplication(ServerManager serverManager, string websitename, string name)
        {
            Site site = GetSite(serverManager, websitename, true);
            Application application = site.Applications["/" + name];
            if (application == null)
            {
                throw new InvalidOperationException(string.Format("The application '{0}' does not exist in the web site '{1}'.", name, websitename));
            }
            site.Applications.Remove(application);
            serverManager.CommitChanges();
        }

        public static void RemoveWebSite(ServerManager serverManager, string name)
        {
            serverManager.Sites.Remove(GetSite(serverManager, name, true));
            serverManager.CommitChanges();
        }

        public static void RemoveFTPSite(ServerManager serverManager, string name)
        {
            RemoveWebSite(serverManager, name);
        }

        public static void CreateFTPSite(ServerManager serverManager, string name, int port, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string path, string appPoolName, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy, bool replaceExisting)
        {
            Site existing = GetSite(serverManager, name, false);
            if (Replaces(existing, replaceExisting, "FTP site", name))
            {
                serverManager.Sites.Remove(existing);
            }
            Site site = serverManager.Sites.Add(name, "ftp", string.Format("*:{0}:", port), path);
            SetIfGiven(site.Applications["/"], "applicationPool", appPoolName);

            ConfigurationElement security = site.GetChildElement("ftpServer").GetChildElement("security");
            security.GetChildElement("authentication").GetChildElement("anonymousAuthentication")["enabled"] = enableAnonymousAuthentication;
            security.GetChildElement("authentication").GetChildElement("basicAuthentication")["enabled"] = enableBasicAuthentication;
            SetIfGiven(security.GetChildElement("ssl"), "controlChannelPolicy", sslControlChannelPolicy);
            SetIfGiven(security.GetChildElement("ssl"), "dataChannelPolicy", sslDataChannelPolicy);

            ConfigurationElementCollection authorization = serverManager.GetApplicationHostConfiguration().GetSection("system.ftpServer/security/authorization", name).GetCollection();
            authorization.Clear();
            ConfigurationElement rule = authorization.CreateElement("add");
            SetIfGiven(rule, "accessType", accessType);
            SetIfGiven(rule, "users", users);
            SetIfGiven(rule, "permissions", permissions);
            authorization.Add(rule);
            serverManager.CommitChanges();
        }

        public static Site GetSite(ServerManager serverManager, string name, bool throwIfMissing)
        {
            Site site = serverManager.Sites[name];
            if (site == null && throwIfMissing)
            {
                throw new InvalidOperationException(string.Format("The web site '{0}' does not exist.", name));
            }
            return site;
        }

        public static ApplicationPool GetApplicationPool(ServerManager serverManager, string name)
        {
            ApplicationPool pool = serverManager.ApplicationPools[name];
            if (pool == null)
            {
                throw new InvalidOperationException(string.Format("The application pool '{0}' does not exist.", name));
            }
            return pool;
        }

        private static bool Replaces(ConfigurationElement existing, bool replaceExisting, string kind, string name)
        {
            if (existing != null && !replaceExisting)
            {
                throw new InvalidOperationException(string.Format("The {0} '{1}' already exists.", kind, name));
            }
            return existing != null;
        }

        private static void SetIfGiven(ConfigurationElement element, string attributeName, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                element[attributeName] = value;
            }
        }

        private static void Change(string host, Action<ServerManager> change)
        {
            using (ServerManager serverManager = string.IsNullOrEmpty(host) ? new ServerManager() : ServerManager.OpenRemote(host))
            {
                change(serverManager);
            }
        }

        private static int ChangeAndReport(string host, Action<ServerManager> change)
        {
            try
            {
                Change(host, change);
                return 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.GetAllMessagesAndStackTrace());
                return 1;
            }
        }
    }
}
