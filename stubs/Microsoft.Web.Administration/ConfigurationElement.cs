// Stand-in for the configuration element types of Microsoft.Web.Administration: each one is an
// element of the IIS stand-in's applicationHost.config file.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public class ConfigurationElement
    {
        internal ConfigurationElement(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; private set; }

        public object this[string attributeName]
        {
            // The getter gives the raw attribute text, or null when the attribute is absent; the
            // real indexer returns the typed value, such as a bool, or the schema default.
            get { return (string)Element.Attribute(attributeName); }
            // Any attribute name is accepted and written as invariant text, with bools in lower
            // case; the real setter checks the name and type against the IIS schema and throws on
            // unknown ones.
            set { Element.SetAttributeValue(attributeName, value is bool ? value.ToString().ToLowerInvariant() : Convert.ToString(value, CultureInfo.InvariantCulture)); }
        }

        public ConfigurationElement GetChildElement(string elementName)
        {
            // A missing child element is created on first access here; the real method rejects
            // names that its schema does not define.
            return new ConfigurationElement(Child(Element, elementName));
        }

        public ConfigurationElementCollection GetCollection()
        {
            return new ConfigurationElementCollection(Element);
        }

        internal T GetValue<T>(string attributeName, T defaultValue)
        {
            string value = (string)this[attributeName];
            if (value == null)
            {
                return defaultValue;
            }
            if (typeof(T).IsEnum)
            {
                return (T)Enum.Parse(typeof(T), value);
            }
            if (typeof(T) == typeof(TimeSpan))
            {
                return (T)(object)TimeSpan.Parse(value, CultureInfo.InvariantCulture);
            }
            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }

        internal static XElement Child(XElement parent, string path)
        {
            foreach (string name in path.Split('/'))
            {
                XElement child = parent.Element(name);
                if (child == null)
                {
                    child = new XElement(name);
                    parent.Add(child);
                }
                parent = child;
            }
            return parent;
        }
    }

    public class ConfigurationSection : ConfigurationElement
    {
        internal ConfigurationSection(XElement element) : base(element)
        {
        }
    }

    public class ConfigurationElementCollectionBase<T> : ConfigurationElement, IEnumerable<T> where T : ConfigurationElement
    {
        private readonly string _childName;
        private readonly Func<XElement, T> _create;

        internal ConfigurationElementCollectionBase(XElement element, string childName, Func<XElement, T> create) : base(element)
        {
            _childName = childName;
            _create = create;
        }

        private IEnumerable<XElement> Items
        {
            get { return _childName == null ? Element.Elements() : Element.Elements(_childName); }
        }

        public T Add(T element)
        {
            Element.Add(element.Element);
            return element;
        }

        public void Remove(T element)
        {
            element.Element.Remove();
        }

        public void Clear()
        {
            Items.Remove();
        }

        internal T AddNew()
        {
            return Add(_create(new XElement(_childName)));
        }

        internal T Find(string attributeName, string value)
        {
            return this.FirstOrDefault(item => string.Equals((string)item[attributeName], value, StringComparison.OrdinalIgnoreCase));
        }

        public IEnumerator<T> GetEnumerator()
        {
            return Items.Select(_create).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ConfigurationElementCollection : ConfigurationElementCollectionBase<ConfigurationElement>
    {
        internal ConfigurationElementCollection(XElement element) : base(element, null, item => new ConfigurationElement(item))
        {
        }

        public ConfigurationElement CreateElement(string elementTagName)
        {
            return new ConfigurationElement(new XElement(elementTagName));
        }
    }

    public class Configuration
    {
        private readonly XElement _root;

        internal Configuration(XElement root)
        {
            _root = root;
        }

        public ConfigurationSection GetSection(string sectionPath, string locationPath)
        {
            XElement location = _root.Elements("location").FirstOrDefault(item => (string)item.Attribute("path") == locationPath);
            if (location == null)
            {
                location = new XElement("location", new XAttribute("path", locationPath));
                _root.Add(location);
            }
            return new ConfigurationSection(ConfigurationElement.Child(location, sectionPath));
        }
    }
}
