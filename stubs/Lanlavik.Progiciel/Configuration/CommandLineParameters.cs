// Stand-in for the maker's framework class Lanlavik.Progiciel.Configuration.CommandLineParameters: the options the application was started with.
using System;

namespace Lanlavik.Progiciel.Configuration
{
    public class CommandLineParameters
    {
        public static CommandLineParameters Default { get; } = Parse(Environment.GetCommandLineArgs());

        public TestParameters Test { get; } = new TestParameters();

        /// <summary>Reads "/Test.UseDemoServices=true" and "/Test.RuntimeEnvironment=PROD" style options (leading '/' or '-').</summary>
        public static CommandLineParameters Parse(string[] args)
        {
            CommandLineParameters parameters = new CommandLineParameters();
            foreach (string arg in args ?? Array.Empty<string>())
            {
                string option = arg.TrimStart('/', '-');
                int equals = option.IndexOf('=');
                if (equals <= 0)
                    continue;

                string name = option.Substring(0, equals);
                string value = option.Substring(equals + 1);
                if (string.Equals(name, "Test.UseDemoServices", StringComparison.OrdinalIgnoreCase) && bool.TryParse(value, out bool useDemoServices))
                    parameters.Test.UseDemoServices = useDemoServices;
                else if (string.Equals(name, "Test.RuntimeEnvironment", StringComparison.OrdinalIgnoreCase))
                    parameters.Test.RuntimeEnvironment = value;
            }

            return parameters;
        }

        public class TestParameters
        {
            public bool? UseDemoServices { get; set; }

            public string RuntimeEnvironment { get; set; }
        }
    }
}
