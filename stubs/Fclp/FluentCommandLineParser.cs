// Stand-in for FluentCommandLineParser (Fclp, not served here): a small working parser with the members
// that RENBERA.PDFSignerPlus.Classes.ArgumentsParser calls. Options: -x value, --name value, -x:value, --name=value.
using Fclp.Internals;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Fclp.Internals
{
    public interface ICommandLineOption
    {
        string ShortName { get; }
        bool HasShortName { get; }
        string LongName { get; }
        bool IsRequired { get; }
        string Description { get; }
    }
}

namespace Fclp
{
    public interface ICommandLineParserResult
    {
        bool HelpCalled { get; }
        bool HasErrors { get; }
        string ErrorText { get; }
    }

    public class CommandLineOption : ICommandLineOption
    {
        internal PropertyInfo Property;
        public string ShortName { get; private set; }
        public bool HasShortName { get { return !string.IsNullOrEmpty(ShortName); } }
        public string LongName { get; private set; }
        public bool IsRequired { get; private set; }
        public string Description { get; private set; }

        public CommandLineOption As(char shortName, string longName)
        {
            ShortName = shortName.ToString();
            LongName = longName;
            return this;
        }

        public CommandLineOption As(string longName)
        {
            LongName = longName;
            return this;
        }

        public CommandLineOption WithDescription(string description)
        {
            Description = description;
            return this;
        }

        public CommandLineOption Required()
        {
            IsRequired = true;
            return this;
        }
    }

    public class HelpOption
    {
        internal string[] Names;
        internal Action<string> CallbackAction;

        public HelpOption Callback(Action<string> callback)
        {
            CallbackAction = callback;
            return this;
        }
    }

    public class CommandLineParserResult : ICommandLineParserResult
    {
        public bool HelpCalled { get; internal set; }
        public bool HasErrors { get { return !string.IsNullOrEmpty(ErrorText); } }
        public string ErrorText { get; internal set; }
    }

    public class FluentCommandLineParser<T> where T : new()
    {
        private readonly List<CommandLineOption> options = new List<CommandLineOption>();
        private HelpOption help;

        public T Object { get; } = new T();

        public IEnumerable<ICommandLineOption> Options { get { return options; } }

        public CommandLineOption Setup<TProp>(Expression<Func<T, TProp>> property)
        {
            var option = new CommandLineOption { Property = (PropertyInfo)((MemberExpression)property.Body).Member };
            options.Add(option);
            return option;
        }

        public HelpOption SetupHelp(params string[] names)
        {
            help = new HelpOption { Names = names };
            return help;
        }

        public ICommandLineParserResult Parse(string[] args)
        {
            var result = new CommandLineParserResult();
            var errors = new List<string>();
            var found = new HashSet<CommandLineOption>();
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                bool isLong = arg.StartsWith("--");
                if (!isLong && !arg.StartsWith("-"))
                {
                    continue; // hodnota bez volby (napr. cesta k exe) se ignoruje
                }
                string name = arg.Substring(isLong ? 2 : 1);
                string value = null;
                int sep = name.IndexOfAny(new[] { '=', ':' });
                if (sep > 0)
                {
                    value = name.Substring(sep + 1);
                    name = name.Substring(0, sep);
                }
                if (help != null && help.Names.Contains(name))
                {
                    result.HelpCalled = true;
                    help.CallbackAction?.Invoke(string.Empty);
                    return result;
                }
                var option = options.FirstOrDefault(o => o.LongName == name || (!isLong && o.ShortName == name));
                if (option == null)
                {
                    errors.Add($"Unknown option '{arg}'.");
                    continue;
                }
                if (value == null && i + 1 < args.Length && !args[i + 1].StartsWith("-"))
                {
                    value = args[++i];
                }
                if (value == null && option.Property.PropertyType != typeof(bool))
                {
                    errors.Add($"Option '{arg}' has no value.");
                    continue;
                }
                option.Property.SetValue(Object, value == null ? true : Convert.ChangeType(value, option.Property.PropertyType));
                found.Add(option);
            }
            foreach (var option in options.Where(o => o.IsRequired && !found.Contains(o)))
            {
                errors.Add($"Option '{(option.HasShortName ? option.ShortName + ":" : "")}{option.LongName}' is required.");
            }
            result.ErrorText = string.Join(Environment.NewLine, errors);
            return result;
        }
    }
}
