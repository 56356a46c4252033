// Stand-in for the NAnt host program: runs a build file's <loadtasks assembly="..."/> elements and
// then each task element in order, its attributes set through [TaskAttribute].
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using NAnt.Core.Attributes;

namespace NAnt.Core
{
    /// <summary>
    /// Any element other than loadtasks must name a task already loaded, and attribute values reach
    /// Convert.ChangeType as written, without the ${...} property expansion real NAnt performs; the
    /// first exception ends the run with exit code 1.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            string buildFile = Path.GetFullPath(args[0]);
            Dictionary<string, Type> tasks = new Dictionary<string, Type>();
            try
            {
                foreach (XElement element in XDocument.Load(buildFile).Root.Elements())
                {
                    string name = element.Name.LocalName;
                    if (name == "loadtasks")
                    {
                        foreach (Type type in Assembly.LoadFrom(Path.Combine(Path.GetDirectoryName(buildFile), (string)element.Attribute("assembly"))).GetTypes())
                        {
                            if (type.IsSubclassOf(typeof(Task)) && type.IsDefined(typeof(TaskNameAttribute), false))
                            {
                                tasks[type.GetCustomAttribute<TaskNameAttribute>().Name] = type;
                            }
                        }
                        continue;
                    }
                    if (!tasks.ContainsKey(name))
                    {
                        throw new BuildException(string.Format("Invalid element <{0}>. Unknown task or datatype.", name));
                    }
                    Task task = (Task)Activator.CreateInstance(tasks[name]);
                    foreach (PropertyInfo property in tasks[name].GetProperties())
                    {
                        TaskAttributeAttribute attribute = property.GetCustomAttribute<TaskAttributeAttribute>();
                        string value = attribute == null ? null : (string)element.Attribute(attribute.Name);
                        if (value != null)
                        {
                            property.SetValue(task, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture));
                        }
                        else if (attribute != null && attribute.Required)
                        {
                            throw new BuildException(string.Format("'{0}' is a required attribute of <{1} ... />.", attribute.Name, name));
                        }
                    }
                    task.Execute();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                Console.WriteLine("BUILD FAILED");
                return 1;
            }
            Console.WriteLine("BUILD SUCCEEDED");
            return 0;
        }
    }
}
