// Stand-in for CommandLine.Text.HelpText of the CommandLineParser 1.9 library: the usage screen.
using System;
using System.Reflection;
using System.Text;

namespace CommandLine.Text
{
    public class HelpText
    {
        private readonly StringBuilder _preOptions = new StringBuilder();
        private readonly StringBuilder _options = new StringBuilder();

        public HelpText(string heading)
        {
            _preOptions.AppendLine(heading);
        }

        public bool AdditionalNewLineAfterOption { get; set; }

        public void AddPreOptionsLine(string value)
        {
            _preOptions.AppendLine(value);
        }

        public void AddOptions(object options)
        {
            foreach (FieldInfo field in options.GetType().GetFields())
            {
                OptionAttribute option = field.GetCustomAttribute<OptionAttribute>();
                if (option != null)
                {
                    // Only '--' and the long name are listed here; the real HelpText also shows
                    // the short name with a single dash.
                    AddOption("--" + option.LongName, (option.Required ? "Required. " : string.Empty) + option.HelpText);
                }
            }
            foreach (MethodInfo method in options.GetType().GetMethods())
            {
                HelpOptionAttribute help = method.GetCustomAttribute<HelpOptionAttribute>();
                if (help != null)
                {
                    AddOption("--help", help.HelpText);
                }
            }
        }

        private void AddOption(string name, string helpText)
        {
            _options.AppendLine(string.Format("  {0,-28}{1}", name, helpText));
            if (AdditionalNewLineAfterOption)
            {
                _options.AppendLine();
            }
        }

        public override string ToString()
        {
            return string.Format("{0}{1}{2}", _preOptions, Environment.NewLine, _options);
        }

        public static implicit operator string(HelpText info)
        {
            return info.ToString();
        }
    }
}
