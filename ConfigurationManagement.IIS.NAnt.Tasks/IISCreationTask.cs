/*
 * Adds optional attributes to IISTask for the create tasks. IISCreationTask adds replaceexisting,
 * and AuthenticatedIISCreationTask adds the anonymous and basic authentication flags used by the
 * app, web-site and FTP create tasks.
 */
using NAnt.Core;
using NAnt.Core.Attributes;

namespace ConfigurationManagement.IIS.NAnt.Tasks
{
    public abstract class IISCreationTask : IISTask
    {
        /// <summary>
        /// Defaults to false when the attribute is omitted, so false is sent unless the build file
        /// sets it.
        /// </summary>
        private bool _replaceExisting;

        [TaskAttribute("replaceexisting")]
        public bool ReplaceExisting
        {
            get { return _replaceExisting; }
            set { _replaceExisting = value; }
        }
    }

    public abstract class AuthenticatedIISCreationTask : IISCreationTask
    {
        private bool _enableBasic;
        private bool _enableAnonymous;

        [TaskAttribute("enableanonymousauthentication")]
        public bool EnableAnonymousAuthentication
        {
            get { return _enableAnonymous; }
            set { _enableAnonymous = value; }
        }

        [TaskAttribute("enablebasicauthentication")]
        public bool EnableBasicAuthentication
        {
            get { return _enableBasic; }
            set { _enableBasic = value; }
        }
    }
}
