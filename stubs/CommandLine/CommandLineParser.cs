// Stand-in for the CommandLineParser 1.9 library (namespace CommandLine), which no registry serves:
// only the members that the kit's programs call.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Field)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }

        public string ShortName { get; private set; }
        public string LongName { get; private set; }
        public bool Required { get; set; }
        public string HelpText { get; set; }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : Attribute
    {
        public string HelpText { get; set; }
    }

    public class CommandLineParserSettings
    {
        public CommandLineParserSettings(TextWriter helpWriter)
        {
            HelpWriter = helpWriter;
        }

        public TextWriter HelpWriter { get; private set; }
    }

    public interface ICommandLineParser
    {
        bool ParseArguments(string[] args, object options);
    }

    public class CommandLineParser : ICommandLineParser
    {
        private readonly CommandLineParserSettings _settings;

        public CommandLineParser(CommandLineParserSettings settings)
        {
            _settings = settings;
        }

        public bool ParseArguments(string[] args, object options)
        {
            List<FieldInfo> given = new List<FieldInfo>();
            for (int i = 0; i < args.Length; i++)
            {
                // Only '--' plus the long name is matched here; the real library also accepts the
                // short name after a single dash.
                FieldInfo field = options.GetType().GetFields().FirstOrDefault(f => f.IsDefined(typeof(OptionAttribute), false) && "--" + f.GetCustomAttribute<OptionAttribute>().LongName == args[i]);
                // Every option here needs a following value, even a bool one, which the real
                // library treats as a switch without a value.
                if (field == null || i + 1 == args.Length)
                {
                    return WriteHelp(options);
                }
                try
                {
                    field.SetValue(options, Convert.ChangeType(args[++i], field.FieldType, CultureInfo.InvariantCulture));
                }
                catch (FormatException)
                {
                    return WriteHelp(options);
                }
                given.Add(field);
            }
            if (options.GetType().GetFields().Any(f => f.IsDefined(typeof(OptionAttribute), false) && f.GetCustomAttribute<OptionAttribute>().Required && !given.Contains(f)))
            {
                return WriteHelp(options);
            }
            return true;
        }

        private bool WriteHelp(object options)
        {
            MethodInfo usage = options.GetType().GetMethods().First(m => m.IsDefined(typeof(HelpOptionAttribute), false));
            _settings.HelpWriter.WriteLine(usage.Invoke(options, null));
            return false;
        }
    }
}
