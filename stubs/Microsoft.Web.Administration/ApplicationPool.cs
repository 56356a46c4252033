// Stand-in for the application pool types of Microsoft.Web.Administration: an <add> element of
// <applicationPools> in the IIS stand-in's file, its state kept in the attribute "state".
using System;
using System.Xml.Linq;

namespace Microsoft.Web.Administration
{
    public enum ObjectState
    {
        Starting = 0,
        Started = 1,
        Stopping = 2,
        Stopped = 3,
        Unknown = 4,
    }

    public enum ManagedPipelineMode
    {
        Integrated = 0,
        Classic = 1,
    }

    public enum ProcessModelIdentityType
    {
        LocalSystem = 0,
        LocalService = 1,
        NetworkService = 2,
        SpecificUser = 3,
        ApplicationPoolIdentity = 4,
    }

    public class ApplicationPoolCollection : ConfigurationElementCollectionBase<ApplicationPool>
    {
        internal ApplicationPoolCollection(XElement element) : base(element, "add", item => new ApplicationPool(item))
        {
        }

        public new ApplicationPool this[string name]
        {
            get { return Find("name", name); }
        }

        public ApplicationPool Add(string name)
        {
            ApplicationPool pool = AddNew();
            pool.Name = name;
            // Adding a pool here also marks it as started; the real Add only creates the
            // configuration element.
            pool.Start();
            return pool;
        }
    }

    public class ApplicationPool : ConfigurationElement
    {
        internal ApplicationPool(XElement element) : base(element)
        {
        }

        public string Name
        {
            get { return (string)this["name"]; }
            set { this["name"] = value; }
        }

        public bool AutoStart
        {
            get { return GetValue("autoStart", true); }
            set { this["autoStart"] = value; }
        }

        public ManagedPipelineMode ManagedPipelineMode
        {
            get { return GetValue("managedPipelineMode", ManagedPipelineMode.Integrated); }
            set { this["managedPipelineMode"] = value; }
        }

        public ApplicationPoolProcessModel ProcessModel
        {
            get { return new ApplicationPoolProcessModel(Child(Element, "processModel")); }
        }

        public ApplicationPoolRecycling Recycling
        {
            get { return new ApplicationPoolRecycling(Child(Element, "recycling")); }
        }

        public ObjectState State
        {
            get { return GetValue("state", ObjectState.Started); }
        }

        public ObjectState Start()
        {
            // Start and Stop here only write a state attribute into the file; the real methods ask
            // IIS to start or stop the pool, whose state is not stored in the configuration.
            this["state"] = ObjectState.Started;
            return State;
        }

        public ObjectState Stop()
        {
            this["state"] = ObjectState.Stopped;
            return State;
        }
    }

    public class ApplicationPoolProcessModel : ConfigurationElement
    {
        internal ApplicationPoolProcessModel(XElement element) : base(element)
        {
        }

        public ProcessModelIdentityType IdentityType
        {
            get { return GetValue("identityType", ProcessModelIdentityType.ApplicationPoolIdentity); }
            set { this["identityType"] = value; }
        }

        public TimeSpan IdleTimeout
        {
            get { return GetValue("idleTimeout", TimeSpan.FromMinutes(20)); }
            set { this["idleTimeout"] = value; }
        }
    }

    public class ApplicationPoolRecycling : ConfigurationElement
    {
        internal ApplicationPoolRecycling(XElement element) : base(element)
        {
        }

        public ApplicationPoolPeriodicRestart PeriodicRestart
        {
            get { return new ApplicationPoolPeriodicRestart(Child(Element, "periodicRestart")); }
        }
    }

    public class ApplicationPoolPeriodicRestart : ConfigurationElement
    {
        internal ApplicationPoolPeriodicRestart(XElement element) : base(element)
        {
        }

        public TimeSpan Time
        {
            get { return GetValue("time", TimeSpan.FromHours(29)); }
            set { this["time"] = value; }
        }

        public ScheduleCollection Schedule
        {
            get { return new ScheduleCollection(Child(Element, "schedule")); }
        }
    }

    public class ScheduleCollection : ConfigurationElementCollectionBase<Schedule>
    {
        internal ScheduleCollection(XElement element) : base(element, "add", item => new Schedule(item))
        {
        }

        public Schedule Add(TimeSpan time)
        {
            Schedule schedule = AddNew();
            schedule.Time = time;
            return schedule;
        }
    }

    public class Schedule : ConfigurationElement
    {
        internal Schedule(XElement element) : base(element)
        {
        }

        public TimeSpan Time
        {
            get { return GetValue("value", TimeSpan.Zero); }
            set { this["value"] = value; }
        }
    }
}
