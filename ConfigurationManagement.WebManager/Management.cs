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
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class Management : IManagement
    {
        private object _changingOperationsLockObject = new object();

        public void StartApplicationPool(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.StartAppPool(WebManagerCache.ServiceManager, name);
            }
        }

        private void CheckServiceManager()
        {
            if (WebManagerCache.ServiceManager == null)
            {
                SetUp();
            }
        }

        public void StartWebSite(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.StartWebSite(WebManagerCache.ServiceManager, name);
            }
        }

        public void StopApplicationPool(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.StopAppPool(WebManagerCache.ServiceManager, name);
            }
        }

        public void StopWebSite(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.StopWebSite(WebManagerCache.ServiceManager, name);
            }
        }

        public void CreateApplicationPool(string name, string managedruntimeversion, string managedpipelinemode, string autostart, string identitytype, string processmodelusername, string processmodelpassword, bool replaceExisting, TimeSpan idletimeout, string periodicScheduledDailyRecycle, TimeSpan regularInterval)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.CreateAppPool(WebManagerCache.ServiceManager, name, managedruntimeversion, managedpipelinemode, autostart, identitytype, processmodelusername, processmodelpassword, replaceExisting, idletimeout, periodicScheduledDailyRecycle, regularInterval);
            }
        }

        public void CreateApplication(string websitename, string name, string parentApp, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string apppoolname, bool replaceExisting, string enabledProtocols)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.CreateApplication(WebManagerCache.ServiceManager, websitename, name, parentApp, path, enableanonymousauthentication, enablebasicauthentication, apppoolname, replaceExisting, enabledProtocols);
            }
        }

        public void RemoveApplicationPool(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.RemoveAppPool(WebManagerCache.ServiceManager, name);
            }
        }

        public void RemoveApplication(string websitename, string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.RemoveApplication(WebManagerCache.ServiceManager, websitename, name);
            }
        }

        public void RemoveWebSite(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.RemoveWebSite(WebManagerCache.ServiceManager, name);
            }
        }

        public void RemoveFTPSite(string name)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.RemoveFTPSite(WebManagerCache.ServiceManager, name);
            }
        }

        public void CreateWebSite(string name, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string serverautostart, string apppoolname, string bindings, bool replaceExisting, string enabledprotocols)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.CreateWebSite(WebManagerCache.ServiceManager, name, path, enableanonymousauthentication, enablebasicauthentication, serverautostart, apppoolname, bindings, replaceExisting, enabledprotocols);
            }
        }

        public void CreateFTPSite(string name, int port, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string path, string appPoolName, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy, bool replaceExisting)
        {
            lock (_changingOperationsLockObject)
            {
                CheckServiceManager();
                MWAMethods.CreateFTPSite(WebManagerCache.ServiceManager, name, port, enableAnonymousAuthentication, enableBasicAuthentication, path, appPoolName, accessType, users, permissions, sslControlChannelPolicy, sslDataChannelPolicy, replaceExisting);
            }
        }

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

        public StatusResult GetStatus(List<string> appPools, List<string> webSites, List<ApplicationName> apps, List<string> winServices)
        {
            CheckServiceManager();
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
                    svcList = ServiceController.GetServices();

                    if (svcList != null)
                    {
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
                result.Applications = new List<ApplicationStatus>();
                ApplicationStatus status;

                foreach (ApplicationName app in apps)
                {
                    status = new ApplicationStatus();
                    status.AppName = app;

                    if (MWAMethods.ExistsApplication(WebManagerCache.ServiceManager, app.WebSiteName, app.Name))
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
                    site = MWAMethods.GetSite(WebManagerCache.ServiceManager, site_name, false);

                    if (site != null)
                    {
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

                    if (MWAMethods.ExistsAppPool(WebManagerCache.ServiceManager, pool_name))
                    {
                        pool = MWAMethods.GetApplicationPool(WebManagerCache.ServiceManager, pool_name);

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

        public void SetUp()
        {
            WebManagerCache.ServiceManager = new ServerManager();
        }

        public void TearDown()
        {
            if (WebManagerCache.ServiceManager != null)
            {
                WebManagerCache.ServiceManager.Dispose();
                WebManagerCache.ServiceManager = null;
            }
        }
    }
}
