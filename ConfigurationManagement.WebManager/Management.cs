/*
 * Implements the administration service as one WCF instance that forwards each IIS change to
 * MWAMethods, using the ServerManager held in WebManagerCache. Every create, remove, start and
 * stop call takes a shared lock, opens the server manager if it is absent, and then delegates.
 * Symbolic-link requests go straight to Junctions. GetStatus builds a StatusResult by probing
 * pools, sites, applications and Windows services for the names it was given. SetUp and TearDown
 * create and dispose the cached ServerManager, and later calls reopen it on demand.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceProcess;
using NAntTasks;
using Microsoft.Web.Administration;
using Fenlalio.CommonLibrary.Interop;

namespace ConfigurationManagement.WebManager
{
    /// <summary>
    /// A single instance serves all calls, so the lock field below is one object shared by every
    /// client.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Management : IManagement
    {
        /// <summary>
        /// Serializes the changing operations, so no two of them use the shared ServerManager at
        /// once; the status and symlink methods do not take this lock.
        /// </summary>
        private object _changingOperationsLockObject = new object();

        public void StartApplicationPool(string name)
        {
            lock (_changingOperationsLockObject)
            {
                // Must run before the MWAMethods call, so that a torn-down or never-initialized
                // cache is reopened instead of null being passed on.
                CheckServerManager();
                MWAMethods.StartAppPool(WebManagerCache.ServerManager, name);
            }
        }

        /// <summary>
        /// Recreates the ServerManager through SetUp when the cache is null, for example after
        /// TearDown; an existing instance is reused as is.
        /// </summary>
        private void CheckServerManager()
        {
            if (WebManagerCache.ServerManager == null)
            {
                SetUp();
            }
        }

        public void StartWebSite(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                MWAMethods.StartWebSite(WebManagerCache.ServerManager, name);
            }
        }

        public void StopApplicationPool(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                MWAMethods.StopAppPool(WebManagerCache.ServerManager, name);
            }
        }

        public void StopWebSite(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                MWAMethods.StopWebSite(WebManagerCache.ServerManager, name);
            }
        }

        public void CreateApplicationPool(string name, string managedruntimeversion, string managedpipelinemode, string autostart, string identitytype, string processmodelusername, string processmodelpassword, bool replaceExisting, TimeSpan idletimeout, string periodicScheduledDailyRecycle, TimeSpan regularInterval)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                // The string settings are forwarded unchanged; this layer does no parsing or
                // checking of them.
                MWAMethods.CreateAppPool(WebManagerCache.ServerManager, name, managedruntimeversion, managedpipelinemode, autostart, identitytype, processmodelusername, processmodelpassword, replaceExisting, idletimeout, periodicScheduledDailyRecycle, regularInterval);
            }
        }

        public void CreateApplication(string websitename, string name, string parentApp, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string apppoolname, bool replaceExisting, string enabledProtocols)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                // parentApp, path and enabledProtocols pass straight through to the helper, with
                // no checks at this layer.
                MWAMethods.CreateApplication(WebManagerCache.ServerManager, websitename, name, parentApp, path, enableanonymousauthentication, enablebasicauthentication, apppoolname, replaceExisting, enabledProtocols);
            }
        }

        public void RemoveApplicationPool(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                MWAMethods.RemoveAppPool(WebManagerCache.ServerManager, name);
            }
        }

        public void RemoveApplication(string websitename, string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                MWAMethods.RemoveApplication(WebManagerCache.ServerManager, websitename, name);
            }
        }

        public void RemoveWebSite(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                MWAMethods.RemoveWebSite(WebManagerCache.ServerManager, name);
            }
        }

        public void RemoveFTPSite(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                MWAMethods.RemoveFTPSite(WebManagerCache.ServerManager, name);
            }
        }

        public void CreateWebSite(string name, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string serverautostart, string apppoolname, string bindings, bool replaceExisting, string enabledprotocols)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                // bindings arrives as one string and is forwarded unchanged together with the
                // other site settings.
                MWAMethods.CreateWebSite(WebManagerCache.ServerManager, name, path, enableanonymousauthentication, enablebasicauthentication, serverautostart, apppoolname, bindings, replaceExisting, enabledprotocols);
            }
        }

        public void CreateFTPSite(string name, int port, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string path, string appPoolName, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy, bool replaceExisting)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServerManager();
                // The port, the access and SSL policies, and the user and permission strings are
                // forwarded unchanged.
                MWAMethods.CreateFTPSite(WebManagerCache.ServerManager, name, port, enableAnonymousAuthentication, enableBasicAuthentication, path, appPoolName, accessType, users, permissions, sslControlChannelPolicy, sslDataChannelPolicy, replaceExisting);
            }
        }

        /// <summary>
        /// A null or empty list does nothing. Links are created in list order, and if the helper
        /// throws, later links are skipped while earlier ones remain.
        /// </summary>
        public void CreateSymLinks(List<SymLinkInfo> symLinks)
        {
            if (symLinks != null && symLinks.Count > 0)
            {
                foreach (SymLinkInfo link in symLinks)
                {
                    Junctions.CreateSymbolicLink(link.LinkPath, link.TargetPath, false);
                }
            }
        }

        /// <summary>
        /// Same as CreateSymLinks except that the helper receives true instead of false as its
        /// third argument.
        /// </summary>
        public void CreateFolderSymLinks(List<SymLinkInfo> symLinks)
        {
            if (symLinks != null && symLinks.Count > 0)
            {
                foreach (SymLinkInfo link in symLinks)
                {
                    Junctions.CreateSymbolicLink(link.LinkPath, link.TargetPath, true);
                }
            }
        }

        /// <summary>
        /// Runs without taking the lock. Each section is filled only when its input list is
        /// non-null: with appPools null and webSites ["A"], ApplicationPools stays null and
        /// WebSites holds one entry for A. Entries follow input order, and duplicate names produce
        /// duplicate entries.
        /// </summary>
        public StatusResult GetStatus(List<string> appPools, List<string> webSites, List<ApplicationName> apps, List<string> winServices)
        {
            // Makes sure the ServerManager exists before the pool, site and application checks
            // read it; the Windows service check does not use it.
            CheckServerManager();
            StatusResult result = new StatusResult();
            CheckApplicationPools(appPools, result);
            CheckWebSites(webSites, result);
            CheckApplications(apps, result);
            CheckWindowsServices(winServices, result);
            return result;
        }

        private void CheckWindowsServices(List<string> winServices, StatusResult result)
        {
            if (winServices != null)
            {
                result.WindowsServices = new List<ObjectStatus>();
                ServiceController[] svcList = null;

                try
                {
                    // Takes one snapshot of all installed services and indexes it, instead of
                    // querying each requested name separately.
                    svcList = ServiceController.GetServices();

                    if (svcList != null)
                    {
                        // Keyed by ServiceName with the default comparer, so lookups are
                        // case-sensitive: a name requested in different case is reported as
                        // NonExistent.
                        Dictionary<string, ServiceController> dict = svcList.ToDictionary(x => x.ServiceName);
                        ObjectStatus status;
                        ServiceController ctrl;

                        foreach (string svcName in winServices)
                        {
                            status = new ObjectStatus();
                            status.Name = svcName;
                            ctrl = null;

                            if (dict.TryGetValue(svcName, out ctrl))
                            {
                                // Only Running maps to Running; Paused, StartPending, StopPending
                                // and every other controller status are reported as Stopped.
                                if (ctrl.Status == ServiceControllerStatus.Running)
                                {
                                    status.State = ObjectState.Running;
                                }
                                else
                                {
                                    status.State = ObjectState.Stopped;
                                }
                            }
                            else
                            {
                                status.State = ObjectState.NonExistent;
                            }

                            result.WindowsServices.Add(status);
                        }
                    }
                }
                finally
                {
                    // Releases every controller in the snapshot, including those that were not
                    // requested, even when building the result throws.
                    if (svcList != null)
                    {
                        foreach (ServiceController ctrl in svcList)
                        {
                            ctrl.Close();
                            ctrl.Dispose();
                        }
                    }
                }
            }
        }

        private void CheckApplications(List<ApplicationName> apps, StatusResult result)
        {
            if (apps != null)
            {
                // Applications only ever report Existent or NonExistent, never Running or Stopped.
                result.Applications = new List<ApplicationStatus>();
                ApplicationStatus status;

                foreach (ApplicationName app in apps)
                {
                    status = new ApplicationStatus();
                    // The caller's ApplicationName object is echoed back, so each result can be
                    // matched to its request.
                    status.AppName = app;

                    if (MWAMethods.ExistsApplication(WebManagerCache.ServerManager, app.WebSiteName, app.Name))
                    {
                        status.State = ObjectState.Existent;
                    }
                    else
                    {
                        status.State = ObjectState.NonExistent;
                    }

                    result.Applications.Add(status);
                }
            }
        }

        private void CheckWebSites(List<string> webSites, StatusResult result)
        {
            if (webSites != null)
            {
                result.WebSites = new List<ObjectStatus>();
                ObjectStatus status;
                Site site;

                foreach (string site_name in webSites)
                {
                    status = new ObjectStatus();
                    status.Name = site_name;
                    // A null site is reported as NonExistent.
                    site = MWAMethods.GetSite(WebManagerCache.ServerManager, site_name, false);

                    if (site != null)
                    {
                        // Fully qualified because this namespace defines its own ObjectState. Only
                        // Started counts as Running; Starting, Stopping and Unknown all become
                        // Stopped.
                        if (site.State == Microsoft.Web.Administration.ObjectState.Started)
                        {
                            status.State = ObjectState.Running;
                        }
                        else
                        {
                            status.State = ObjectState.Stopped;
                        }
                    }
                    else
                    {
                        status.State = ObjectState.NonExistent;
                    }

                    result.WebSites.Add(status);
                }
            }
        }

        private void CheckApplicationPools(List<string> appPools, StatusResult result)
        {
            if (appPools != null)
            {
                result.ApplicationPools = new List<ObjectStatus>();
                ObjectStatus status;
                ApplicationPool pool;

                foreach (string pool_name in appPools)
                {
                    status = new ObjectStatus();
                    status.Name = pool_name;

                    // Existence is checked first, so GetApplicationPool is called only for a pool
                    // that was found; a missing pool becomes NonExistent.
                    if (MWAMethods.ExistsAppPool(WebManagerCache.ServerManager, pool_name))
                    {
                        pool = MWAMethods.GetApplicationPool(WebManagerCache.ServerManager, pool_name);

                        // Same mapping as for sites: Started is Running, and any other IIS state
                        // is Stopped.
                        if (pool.State == Microsoft.Web.Administration.ObjectState.Started)
                        {
                            status.State = ObjectState.Running;
                        }
                        else
                        {
                            status.State = ObjectState.Stopped;
                        }
                    }
                    else
                    {
                        status.State = ObjectState.NonExistent;
                    }

                    result.ApplicationPools.Add(status);
                }
            }
        }

        /// <summary>
        /// Replaces the cached ServerManager with a new one; every later change and status call
        /// reads whichever instance is cached at that moment.
        /// </summary>
        public void SetUp()
        {
            WebManagerCache.ServerManager = new ServerManager();
        }

        public void TearDown()
        {
            // Disposes and clears the cache, so the next IIS call goes through CheckServerManager
            // and opens a new instance; a second TearDown does nothing.
            if (WebManagerCache.ServerManager != null)
            {
                WebManagerCache.ServerManager.Dispose();
                WebManagerCache.ServerManager = null;
            }
        }
    }
}
