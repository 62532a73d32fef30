/*
 * Entry point of an executable that acts both as its own installer and as an out-of-process COM
 * server. The first argument selects the mode: RegServer and UnregServer write or remove the
 * registry entries for the listed classes. Run serves from a console until a key is pressed, and
 * any other argument runs the program as a Windows service. The console and service modes share
 * Start and Stop, which keep one ComRegistration in a static field. The Serilog logger, read from
 * appsettings.json, is set up before anything else; Sanitiser is a formatter that rewrites
 * finished log lines.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;

using Microsoft.Extensions.Configuration;

using Serilog;
using Serilog.Formatting;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// This Guid serves as the AppID that ComRegistration writes and links every CLSID to.
    /// </summary>
    [Guid("96982ED6-F7D4-4844-87DA-47C174AF8911")]
    class Program
    {
        /// <summary>
        /// Must match the installed service's name, because both the AppID's LocalService value and
        /// ServiceBase use it.
        /// </summary>
        public const string ServiceName = "SudoVpnProvider";

        static ComRegistration comRegistration;

        /// <summary>
        /// Only the first argument counts. For example, /regserver, -RegServer and RegServer all
        /// match "RegServer" case-insensitively, and an empty array matches nothing.
        /// </summary>
        static bool isSwitch(string[] args, string value) => args.Length > 0 && (
            args[0].Equals("/" + value, StringComparison.OrdinalIgnoreCase) ||
            args[0].Equals("-" + value, StringComparison.OrdinalIgnoreCase) ||
            args[0].Equals(value, StringComparison.OrdinalIgnoreCase)
        );

        static void Main(string[] args)
        {
            InitialiseLogger();

            // These are the classes whose CLSIDs go into the registry; keep the list in step with
            // the RegisterClass calls in Start.
            var types = new[] {
                typeof(DefaultVpnProvider),
                typeof(DefaultSudoLogger),
                typeof(SudoVpnConfiguration),
                typeof(SudoVpnServer),
                typeof(SudoVpnServerCoordinates),
                typeof(ListServersOptions),
                typeof(KillSwitchOptions)
            };
            if (isSwitch(args, "RegServer"))
            {
                ComRegistration.RegisterService(types);
            }
            else if (isSwitch(args, "UnregServer"))
            {
                ComRegistration.Unregister(types);
            }
            else if (isSwitch(args, "Run"))
            {
                // Console mode blocks on a key press between Start and Stop, so the class objects
                // stay registered until then.
                Start();
                Console.WriteLine("Press any key to stop...");
                Console.ReadKey(true);
                Stop();
            }
            else
            {
                RunService();
            }
        }

        static void RunService()
        {
            try
            {
                using (var service = new Service(Log.Logger))
                {
                    ServiceBase.Run(service);
                }
            }
            catch (Exception e)
            {
                // Failures are logged as fatal and rethrown; the finally block flushes the logger
                // in either case.
                Log.Fatal(e, e.Message);
                throw;
            }
            finally
            {
                Log.CloseAndFlush();
            }
        }

        public class Service : ServiceBase
        {
            private readonly ILogger _logger;

            public Service() : this(Log.Logger) { }

            public Service(ILogger logger)
            {
                _logger = logger;
                ServiceName = Program.ServiceName;
            }

            protected override void OnStart(string[] args)
            {
                _logger.Information("Service starting...");
                Start();
                _logger.Information("Service started.");
            }

            protected override void OnStop()
            {
                _logger.Information("Service stopping...");
                Program.Stop();
                _logger.Information("Service stopped.");
            }
        }

        /// <summary>
        /// Security is set before any class object is registered, and each RegisterClass call
        /// resumes activation for the classes registered so far.
        /// </summary>
        static void Start()
        {
            comRegistration = new ComRegistration();
            comRegistration.InitializeSecurity();
            comRegistration.RegisterClass<DefaultVpnProvider>();
            comRegistration.RegisterClass<DefaultSudoLogger>();
            comRegistration.RegisterClass<SudoVpnConfiguration>();
            comRegistration.RegisterClass<SudoVpnServer>();
            comRegistration.RegisterClass<SudoVpnServerCoordinates>();
            comRegistration.RegisterClass<ListServersOptions>();
            comRegistration.RegisterClass<KillSwitchOptions>();
        }

        /// <summary>
        /// Valid only after Start; before that, comRegistration is null.
        /// </summary>
        static void Stop()
        {
            comRegistration.Dispose();
        }

        private static void InitialiseLogger()
        {
            var assemblyDirectory = AssemblyDirectory();
            var appsettingsPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "appsettings.json");
            // appsettings.json is required and is read from the application base directory; a
            // missing file throws before any logger exists.
            var config = new ConfigurationBuilder()
                .SetBasePath(assemblyDirectory)
                .AddJsonFile(appsettingsPath, optional: false, reloadOnChange: true)
                .Build();

            Log.Logger = new LoggerConfiguration()
                .ReadFrom.Configuration(config)
                .Enrich.WithProcessId()
                .Enrich.WithThreadId()
                .CreateLogger();

            Log.Information("InitialiseLogger assemblyDirectory: " + assemblyDirectory + ", appsettingsPath: " + appsettingsPath);
        }

        static string AssemblyDirectory()
        {
            // CodeBase is a file URI, so its path is unescaped to turn sequences such as %20 back
            // into characters.
            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().CodeBase);
            return Path.GetDirectoryName(Uri.UnescapeDataString(uri.Path));
        }


    }

    /// <summary>
    /// Wraps another Serilog text formatter and rewrites its output before writing it.
    /// </summary>
    public class Sanitiser : ITextFormatter
    {
        private readonly ITextFormatter _formatter;

        public Sanitiser()
        {
            // The default layout includes process and thread ids, which the enrichers in
            // InitialiseLogger supply.
            _formatter = new Serilog.Formatting.Display.MessageTemplateTextFormatter("{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} [{Level}] [PID:{ProcessId}] [TID:{ThreadId}] {Message}{NewLine}{Exception}", null);
        }

        public Sanitiser(ITextFormatter formatter)
        {
            _formatter = formatter;
        }

        public void Format(Serilog.Events.LogEvent logEvent, TextWriter output)
        {
            var sw = new StringWriter();
            _formatter.Format(logEvent, sw);

            // Replaces every case-insensitive match of the fixed pattern with VPN across the whole
            // rendered line, including exception text.
            string sanitised = System.Text.RegularExpressions.Regex.Replace(sw.ToString(), "zalnevel", "VPN",
                System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            output.Write(sanitised);
        }
    }
}
