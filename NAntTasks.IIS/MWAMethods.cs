/*
 * Starts, stops, creates and removes IIS application pools, web sites, applications and FTP sites
 * through Microsoft.Web.Administration's ServerManager. The overloads taking a host string open a
 * ServerManager through Change, run one of the overloads taking a ServerManager, and dispose the
 * manager afterwards. Each overload that edits the configuration first checks that the item
 * exists, through GetSite, GetApplicationPool or Replaces, and ends with CommitChanges, so a
 * failed check or parse saves nothing. The wrappers returning void let exceptions reach the
 * caller, while those returning int go through ChangeAndReport and turn any failure into printed
 * text and a result of 1.
 */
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

        /// <summary>
        /// Returns 0 when the removal ran to the end, or 1 after printing the exception's messages
        /// and stack trace to the console.
        /// </summary>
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
            // A missing pool throws InvalidOperationException here, before anything is changed or
            // committed.
            GetApplicationPool(serverManager, name).Start();
            serverManager.CommitChanges();
        }

        public static void StopAppPool(ServerManager serverManager, string name)
        {
            GetApplicationPool(serverManager, name).Stop();
            serverManager.CommitChanges();
        }

        public static void StartWebSite(ServerManager serverManager, string name)
        {
            // Passing true makes a missing site throw InvalidOperationException instead of giving
            // null.
            GetSite(serverManager, name, true).Start();
            serverManager.CommitChanges();
        }

        public static void StopWebSite(ServerManager serverManager, string name)
        {
            GetSite(serverManager, name, true).Stop();
            serverManager.CommitChanges();
        }

        public static void CreateAppPool(ServerManager serverManager, string name, string managedRuntimeVersion, string managedPipelineMode, string autoStart, string identityType, string processModelUserName, string processModelPassword, bool replaceExisting, TimeSpan idleTimeout, string periodicScheduledDailyRecycle, TimeSpan regularInterval)
        {
            // An existing pool of the same name is removed first only when replaceExisting is
            // true; otherwise Replaces throws and nothing is saved.
            ApplicationPool existing = serverManager.ApplicationPools[name];
            if (Replaces(existing, replaceExisting, "application pool", name))
            {
                serverManager.ApplicationPools.Remove(existing);
            }
            ApplicationPool pool = serverManager.ApplicationPools.Add(name);
            // Optional string settings are written only when they are non-empty, so an empty
            // argument keeps the server's default rather than clearing a value.
            SetIfGiven(pool, "managedRuntimeVersion", managedRuntimeVersion);
            if (!string.IsNullOrEmpty(managedPipelineMode))
            {
                // Parsing ignores case, so 'classic' and 'Classic' both give
                // ManagedPipelineMode.Classic; an unknown name makes Enum.Parse throw
                // ArgumentException before CommitChanges runs.
                pool.ManagedPipelineMode = (ManagedPipelineMode)Enum.Parse(typeof(ManagedPipelineMode), managedPipelineMode, true);
            }
            if (!string.IsNullOrEmpty(autoStart))
            {
                // bool.Parse accepts only 'true' or 'false', in any case and with surrounding
                // spaces; a value such as '1' throws FormatException.
                pool.AutoStart = bool.Parse(autoStart);
            }
            if (!string.IsNullOrEmpty(identityType))
            {
                pool.ProcessModel.IdentityType = (ProcessModelIdentityType)Enum.Parse(typeof(ProcessModelIdentityType), identityType, true);
            }
            SetIfGiven(pool.ProcessModel, "userName", processModelUserName);
            SetIfGiven(pool.ProcessModel, "password", processModelPassword);
            // The two TimeSpan arguments are always written, unlike the string settings, so
            // TimeSpan.Zero sets a zero value instead of keeping a default.
            pool.ProcessModel.IdleTimeout = idleTimeout;
            pool.Recycling.PeriodicRestart.Time = regularInterval;
            if (!string.IsNullOrEmpty(periodicScheduledDailyRecycle))
            {
                // A list such as '03:00, 15:30' adds two daily recycle times, 3:00 and 15:30; each
                // piece is trimmed first, and an empty piece, as from a trailing comma, makes
                // TimeSpan.Parse throw FormatException.
                foreach (string time in periodicScheduledDailyRecycle.Split(','))
                {
                    pool.Recycling.PeriodicRestart.Schedule.Add(TimeSpan.Parse(time.Trim()));
                }
            }
            serverManager.CommitChanges();
        }

        public static void CreateWebSite(ServerManager serverManager, string name, string path, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string serverAutoStart, string appPoolName, string bindings, bool replaceExisting, string enabledProtocols)
        {
            // Passing false gives null for a missing site, so Replaces decides whether an existing
            // site is an error or is removed.
            Site existing = GetSite(serverManager, name, false);
            if (Replaces(existing, replaceExisting, "web site", name))
            {
                serverManager.Sites.Remove(existing);
            }
            Site site = null;
            foreach (string binding in (string.IsNullOrEmpty(bindings) ? "http/*:80:" : bindings).Split(','))
            {
                string[] parts = binding.Trim().Split(new char[] { '/' }, 2);
                if (site == null)
                {
                    site = serverManager.Sites.Add(name, parts[0], parts[1], path);
                }
                else
                {
                    site.Bindings.Add(parts[1], parts[0]);
                }
            }
            if (!string.IsNullOrEmpty(serverAutoStart))
            {
                site.ServerAutoStart = bool.Parse(serverAutoStart);
            }
            // Pool and protocols go on the root application '/', which Sites.Add creates along
            // with the site.
            SetIfGiven(site.Applications["/"], "applicationPool", appPoolName);
            SetIfGiven(site.Applications["/"], "enabledProtocols", enabledProtocols);
            // Web authentication is written to a location section keyed by the site name, not to
            // the site element itself.
            SetAuthentication(serverManager, name, enableAnonymousAuthentication, enableBasicAuthentication);
            serverManager.CommitChanges();
        }

        public static void CreateApplication(ServerManager serverManager, string websitename, string name, string parentApp, string path, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string apppoolname, bool replaceExisting, string enabledProtocols)
        {
            Site site = GetSite(serverManager, websitename, true);
            // A parentApp of 'api' and a name of 'v1' give '/api/v1'; with no parent the path is
            // '/v1'.
            string applicationPath = string.IsNullOrEmpty(parentApp) ? "/" + name : string.Format("/{0}/{1}", parentApp, name);
            Application existing = site.Applications[applicationPath];
            if (Replaces(existing, replaceExisting, "application", applicationPath))
            {
                site.Applications.Remove(existing);
            }
            Application application = site.Applications.Add(applicationPath, path);
            SetIfGiven(application, "applicationPool", apppoolname);
            SetIfGiven(application, "enabledProtocols", enabledProtocols);
            // The location key joins site name and application path, for example 'Shop/api/v1', so
            // authentication applies to this application only.
            SetAuthentication(serverManager, websitename + applicationPath, enableAnonymousAuthentication, enableBasicAuthentication);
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
            // The path is '/' plus the name, so a nested application is named as 'api/v1' to give
            // '/api/v1'.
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
            // FTP sites sit in the same site collection as web sites, so they are removed the same
            // way.
            RemoveWebSite(serverManager, name);
        }

        public static void CreateFTPSite(ServerManager serverManager, string name, int port, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string path, string appPoolName, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy, bool replaceExisting)
        {
            Site existing = GetSite(serverManager, name, false);
            if (Replaces(existing, replaceExisting, "FTP site", name))
            {
                serverManager.Sites.Remove(existing);
            }
            // The site gets a single FTP binding on every address at the given port with no host
            // name; port 21 gives '*:21:'.
            Site site = serverManager.Sites.Add(name, "ftp", string.Format("*:{0}:", port), path);
            SetIfGiven(site.Applications["/"], "applicationPool", appPoolName);

            // FTP authentication and SSL settings live under the site's own ftpServer/security
            // element, unlike web authentication, which SetAuthentication writes to a location
            // section.
            ConfigurationElement security = site.GetChildElement("ftpServer").GetChildElement("security");
            security.GetChildElement("authentication").GetChildElement("anonymousAuthentication")["enabled"] = enableAnonymousAuthentication;
            security.GetChildElement("authentication").GetChildElement("basicAuthentication")["enabled"] = enableBasicAuthentication;
            SetIfGiven(security.GetChildElement("ssl"), "controlChannelPolicy", sslControlChannelPolicy);
            SetIfGiven(security.GetChildElement("ssl"), "dataChannelPolicy", sslDataChannelPolicy);

            // The authorization rules come from a location section for the site name; Clear drops
            // every existing rule, so the site ends with exactly one add rule built from the given
            // access type, users and permissions.
            ConfigurationElementCollection authorization = serverManager.GetApplicationHostConfiguration().GetSection("system.ftpServer/security/authorization", name).GetCollection();
            authorization.Clear();
            ConfigurationElement rule = authorization.CreateElement("add");
            SetIfGiven(rule, "accessType", accessType);
            SetIfGiven(rule, "users", users);
            SetIfGiven(rule, "permissions", permissions);
            authorization.Add(rule);
            serverManager.CommitChanges();
        }

        /// <summary>
        /// The collection indexer gives null for an unknown name, which becomes an exception only
        /// when throwIfMissing is true.
        /// </summary>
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

        public static bool ExistsAppPool(ServerManager serverManager, string name)
        {
            return serverManager.ApplicationPools[name] != null;
        }

        /// <summary>
        /// A missing site gives false rather than throwing, and the application path is built as in
        /// RemoveApplication, so the two agree on what exists.
        /// </summary>
        public static bool ExistsApplication(ServerManager serverManager, string websitename, string name)
        {
            Site site = GetSite(serverManager, websitename, false);
            return site != null && site.Applications["/" + name] != null;
        }

        private static void SetAuthentication(ServerManager serverManager, string locationPath, bool enableAnonymousAuthentication, bool enableBasicAuthentication)
        {
            Configuration configuration = serverManager.GetApplicationHostConfiguration();
            configuration.GetSection("system.webServer/security/authentication/anonymousAuthentication", locationPath)["enabled"] = enableAnonymousAuthentication;
            configuration.GetSection("system.webServer/security/authentication/basicAuthentication", locationPath)["enabled"] = enableBasicAuthentication;
        }

        /// <summary>
        /// Returns true when an existing item must be removed, false when nothing exists, and
        /// throws when an item exists but replacement was not asked for. The caller does the
        /// removal, because pools, sites and applications each live in a different collection.
        /// </summary>
        private static bool Replaces(ConfigurationElement existing, bool replaceExisting, string kind, string name)
        {
            if (existing != null && !replaceExisting)
            {
                throw new InvalidOperationException(string.Format("The {0} '{1}' already exists.", kind, name));
            }
            return existing != null;
        }

        /// <summary>
        /// Null and empty both mean not given, so the attribute keeps its current value; this
        /// helper cannot blank a setting.
        /// </summary>
        private static void SetIfGiven(ConfigurationElement element, string attributeName, string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                element[attributeName] = value;
            }
        }

        /// <summary>
        /// A null or empty host opens the local server, and any other value opens that machine
        /// through OpenRemote. The using block disposes the manager even when the change throws,
        /// and nothing is saved unless the change calls CommitChanges itself.
        /// </summary>
        private static void Change(string host, Action<ServerManager> change)
        {
            using (ServerManager serverManager = string.IsNullOrEmpty(host) ? new ServerManager() : ServerManager.OpenRemote(host))
            {
                change(serverManager);
            }
        }

        private static int ChangeAndReport(string host, Action<ServerManager> change)
        {
            // Every exception is caught, including lookup and parse failures; the output lists all
            // inner messages before the outer stack trace.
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
