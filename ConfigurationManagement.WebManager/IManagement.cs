/*
 * Defines the WCF service contract for remote IIS administration. It covers creating, removing,
 * starting and stopping application pools, web sites, applications and FTP sites, plus creating
 * symbolic links and querying status. SetUp opens the shared server manager and TearDown releases
 * it, while in Management every other IIS operation opens it on demand when it is absent.
 * GetStatus takes four optional name lists and answers each non-null one in the matching section
 * of a StatusResult.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using Microsoft.Web.Administration;

namespace ConfigurationManagement.WebManager
{
    [ServiceContract]
    public interface IManagement
    {
        [OperationContract]
        void SetUp();

        [OperationContract]
        void TearDown();

        [OperationContract]
        void StartApplicationPool(string name);

        [OperationContract]
        void StartWebSite(string name);

        [OperationContract]
        void StopApplicationPool(string name);

        [OperationContract]
        void StopWebSite(string name);

        [OperationContract]
        void RemoveApplicationPool(string name);

        [OperationContract]
        void RemoveApplication(string websitename, string name);

        [OperationContract]
        void RemoveWebSite(string name);

        [OperationContract]
        void RemoveFTPSite(string name);

        /// <summary>
        /// Several settings, such as autostart, identitytype and the recycle schedule, travel as
        /// strings and reach the IIS helper in Management unchanged.
        /// </summary>
        [OperationContract]
        void CreateApplicationPool(string name, string managedruntimeversion, string managedpipelinemode, string autostart, string identitytype, string processmodelusername, string processmodelpassword, bool replaceExisting, TimeSpan idletimeout, string periodicScheduledDailyRecycle, TimeSpan regularInterval);

        [OperationContract]
        void CreateApplication(string websitename, string name, string parentApp, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string apppoolname, bool replaceExisting, string enabledProtocols);

        [OperationContract]
        void CreateWebSite(string name, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string serverautostart, string apppoolname, string bindings, bool replaceExisting, string enabledprotocols);

        [OperationContract]
        void CreateFTPSite(string name, int port, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string path, string appPoolName, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy, bool replaceExisting);

        /// <summary>
        /// CreateSymLinks and CreateFolderSymLinks differ only in the flag passed to the link
        /// helper: false here, true for the folder variant.
        /// </summary>
        [OperationContract]
        void CreateSymLinks(List<SymLinkInfo> symLinks);

        [OperationContract]
        void CreateFolderSymLinks(List<SymLinkInfo> symLinks);

        /// <summary>
        /// A null list leaves its StatusResult section null, while an empty list yields an empty
        /// section.
        /// </summary>
        [OperationContract]
        StatusResult GetStatus(List<string> appPools, List<string> webSites, List<ApplicationName> apps, List<string> winServices);
    }
}
