/*
 * A typed WCF client for the IManagement service. Its constructor takes the binding and address,
 * and ClientBase builds Channel from them. Each public method passes its arguments unchanged to
 * the operation of the same name on Channel. The class keeps no state of its own beyond that
 * channel. Faults and transport errors raised by the service reach the caller as exceptions. The
 * tests run SetUp before the other calls. After TearDown, the next call reflects the configuration
 * file as it is on disk at that moment.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ConfigurationManagement.WebManager;

namespace Fenlalio.Practices.ConfigurationManagement.ManagementService
{
    /// <summary>
    /// A service operation that fails, for example when creating a name that already exists without
    /// replaceExisting, surfaces here as a FaultException.
    /// </summary>
    public class ManagementClient : ClientBase<IManagement>
    {
        /// <summary>
        /// Nothing is validated here. A wrong address only shows up on the first call through
        /// Channel.
        /// </summary>
        public ManagementClient(Binding binding, EndpointAddress remoteAddress) : base(binding, remoteAddress)
        {
        }

        public void SetUp()
        {
            Channel.SetUp();
        }

        public void TearDown()
        {
            Channel.TearDown();
        }

        public void StartApplicationPool(string name)
        {
            Channel.StartApplicationPool(name);
        }

        public void StartWebSite(string name)
        {
            Channel.StartWebSite(name);
        }

        public void StopApplicationPool(string name)
        {
            Channel.StopApplicationPool(name);
        }

        public void StopWebSite(string name)
        {
            Channel.StopWebSite(name);
        }

        public void RemoveApplicationPool(string name)
        {
            Channel.RemoveApplicationPool(name);
        }

        public void RemoveApplication(string websitename, string name)
        {
            Channel.RemoveApplication(websitename, name);
        }

        public void RemoveWebSite(string name)
        {
            Channel.RemoveWebSite(name);
        }

        public void RemoveFTPSite(string name)
        {
            Channel.RemoveFTPSite(name);
        }

        /// <summary>
        /// The tests show how the service stores these values. An idletimeout of 5 minutes becomes
        /// processModel idleTimeout "00:05:00". A regularInterval of 12 hours becomes
        /// periodicRestart time "12:00:00". A periodicScheduledDailyRecycle of "03:00,15:30"
        /// becomes two schedule entries, "03:00:00" and "15:30:00".
        /// </summary>
        public void CreateApplicationPool(string name, string managedruntimeversion, string managedpipelinemode, string autostart, string identitytype, string processmodelusername, string processmodelpassword, bool replaceExisting, TimeSpan idletimeout, string periodicScheduledDailyRecycle, TimeSpan regularInterval)
        {
            Channel.CreateApplicationPool(name, managedruntimeversion, managedpipelinemode, autostart, identitytype, processmodelusername, processmodelpassword, replaceExisting, idletimeout, periodicScheduledDailyRecycle, regularInterval);
        }

        /// <summary>
        /// When parentApp is null, the application gets the path "/name" under the site. When
        /// parentApp is "A2" and name is "A3", the path becomes "/A2/A3", and its authentication
        /// settings go into a location with the path "S1/A2/A3".
        /// </summary>
        public void CreateApplication(string websitename, string name, string parentApp, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string apppoolname, bool replaceExisting, string enabledProtocols)
        {
            Channel.CreateApplication(websitename, name, parentApp, path, enableanonymousauthentication, enablebasicauthentication, apppoolname, replaceExisting, enabledProtocols);
        }

        public void CreateWebSite(string name, string path, bool enableanonymousauthentication, bool enablebasicauthentication, string serverautostart, string apppoolname, string bindings, bool replaceExisting, string enabledprotocols)
        {
            Channel.CreateWebSite(name, path, enableanonymousauthentication, enablebasicauthentication, serverautostart, apppoolname, bindings, replaceExisting, enabledprotocols);
        }

        /// <summary>
        /// A port of 2121 produces an ftp binding "*:2121:". accessType, users and permissions
        /// together make a single authorization rule.
        /// </summary>
        public void CreateFTPSite(string name, int port, bool enableAnonymousAuthentication, bool enableBasicAuthentication, string path, string appPoolName, string accessType, string users, string permissions, string sslControlChannelPolicy, string sslDataChannelPolicy, bool replaceExisting)
        {
            Channel.CreateFTPSite(name, port, enableAnonymousAuthentication, enableBasicAuthentication, path, appPoolName, accessType, users, permissions, sslControlChannelPolicy, sslDataChannelPolicy, replaceExisting);
        }
    }
}
