// Stand-in for the site types of Microsoft.Web.Administration: a <site> element of <sites> in the
// IIS stand-in's file, with its applications and bindings, its state kept in the attribute "state".
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    /// <summary>
    /// Each collection wraps an XElement and makes an item wrapper over each child element of its
    /// item name; SiteCollection.Add gives a new site the highest id present plus one (ids 1 and 3
    /// give 4, no sites give 1), a root application and one binding.
    /// </summary>
    public class SiteCollection : ConfigurationElementCollectionBase<Site>
    {
        internal SiteCollection(XElement element) : base(element, "site", item => new Site(item))
        {
        }

        public new Site this[string name]
        {
            get { return Find("name", name); }
        }

        public Site Add(string name, string bindingProtocol, string bindingInformation, string physicalPath)
        {
            long id = this.Select(item => item.Id).DefaultIfEmpty().Max() + 1;
            Site site = AddNew();
            site.Name = name;
            site.Id = id;
            site.Start();
            site.Applications.Add("/", physicalPath);
            site.Bindings.Add(bindingInformation, bindingProtocol);
            return site;
        }
    }

    public class Site : ConfigurationElement
    {
        internal Site(XElement element) : base(element)
        {
        }

        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        public long Id
        {
            get { return GetValue("id", 0L); }
            set { this["id"] = value; }
        }

        public bool ServerAutoStart
        {
            get { return GetValue("serverAutoStart", true); }
            set { this["serverAutoStart"] = value; }
        }

        public ApplicationCollection Applications
        {
            get { return new ApplicationCollection(Element); }
        }

        public BindingCollection Bindings
        {
            get { return new BindingCollection(Child(Element, "bindings")); }
        }

        public ObjectState State
        {
            get { return GetValue("state", ObjectState.Started); }
        }

        public ObjectState Start()
        {
            // Here starting only writes the attribute, whereas the real Site.Start asks IIS to
            // start the site and fails if it cannot.
            this["state"] = ObjectState.Started;
            return State;
        }

        public ObjectState Stop()
        {
            this["state"] = ObjectState.Stopped;
            return State;
        }
    }

    public class ApplicationCollection : ConfigurationElementCollectionBase<Application>
    {
        internal ApplicationCollection(XElement element) : base(element, "application", item => new Application(item))
        {
        }

        public new Application this[string path]
        {
            get { return Find("path", path); }
        }

        public Application Add(string path, string physicalPath)
        {
            Application application = AddNew();
            application.Path = path;
            application.Element.Add(new XElement("virtualDirectory", new XAttribute("path", "/"), new XAttribute("physicalPath", physicalPath)));
            return application;
        }
    }

    public class Application : ConfigurationElement
    {
        internal Application(XElement element) : base(element)
        {
        }

        public string Path
        {
            get { return (string)this["path"]; }
            set { this["path"] = value; }
        }
    }

    public class BindingCollection : ConfigurationElementCollectionBase<Binding>
    {
        internal BindingCollection(XElement element) : base(element, "binding", item => new Binding(item))
        {
        }

        public Binding Add(string bindingInformation, string bindingProtocol)
        {
            Binding binding = AddNew();
            binding.Protocol = bindingProtocol;
            binding.BindingInformation = bindingInformation;
            return binding;
        }
    }

    public class Binding : ConfigurationElement
    {
        internal Binding(XElement element) : base(element)
        {
        }

        public string Protocol
        {
            get { return (string)this["protocol"]; }
            set { this["protocol"] = value; }
        }

        public string BindingInformation
        {
            get { return (string)this["bindingInformation"]; }
            set { this["bindingInformation"] = value; }
        }
    }
}
