// Stand-in for NAnt's core (NAnt.Core), which no registry serves: the task base class, its
// attributes and the build error, with only the members that the kit's tasks call.
using System;
using System.Reflection;

namespace NAnt.Core
{
    /// <summary>
    /// Execute runs Initialize, then ExecuteTask. Log ignores its level and prints every message
    /// under the task's name, where NAnt filters by threshold.
    /// </summary>
    public enum Level
    {
        Debug = 1000,
        Verbose = 2000,
        Info = 3000,
        Warning = 4000,
        Error = 5000,
    }

    public class BuildException : Exception
    {
        public BuildException(string message) : base(message)
        {
        }
    }

    public abstract class Task
    {
        public void Execute()
        {
            Initialize();
            ExecuteTask();
        }

        protected virtual void Initialize()
        {
        }

        protected abstract void ExecuteTask();

        public void Log(Level messageLevel, string message, params object[] args)
        {
            Console.WriteLine("[{0}] {1}", GetType().GetCustomAttribute<Attributes.TaskNameAttribute>().Name, args.Length == 0 ? message : string.Format(message, args));
        }
    }
}

namespace NAnt.Core.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class TaskNameAttribute : Attribute
    {
        public TaskNameAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class TaskAttributeAttribute : Attribute
    {
        public TaskAttributeAttribute(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public bool Required { get; set; }
    }
}
