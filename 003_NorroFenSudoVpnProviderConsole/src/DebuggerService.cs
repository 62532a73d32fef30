using System;
using System.ServiceProcess;
using NorroFen.SudoVpnProviderExe;
using System.IO;
using System.Diagnostics;

namespace NorroFen.SudoVpnProviderConsole
{
    /// <summary>
    /// Service used when debugging the Vpn supplier. When testing such as integration tests it is deployed as a service and the VPN Provider
    /// started once the service has been started.
    /// </summary>
    public class DebuggerService: ServiceBase
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public DebuggerService()
        {
        }

        /// <summary>
        /// This is entry point of the service. When it starts it will attempt to contact the VPN Provider.
        /// </summary>
        /// <param name="args">Command line arguments</param>
        protected override void OnStart(string[] args)
        {
            // The token path is resolved from the current directory, not the executable's
            // location, so launching from another working directory reads a different file or
            // throws.
            var token = File.ReadAllText(Environment.CurrentDirectory + "/../../../int-test-app/config/access-token.json");
            // The connection string is the fixed prefix followed by the raw file contents,
            // including any trailing newline.
            var connectionString = "1:ZALNEVEL:" + token;
            var provider = new DefaultVpnProvider();
            Console.WriteLine("Starting debugging service");
            try
            {
                var stopWatch = Stopwatch.StartNew();
                provider.Connect(connectionString, null);
                // Elapsed time is read before the watch stops, so the figure covers Connect only.
                Console.WriteLine($"VPN Provider is taking {stopWatch.ElapsedMilliseconds} milliseconds to connect");
                stopWatch.Stop();
            }
            catch (Exception error)
            {
                Console.WriteLine("Error making a connection " + error.Message);
                // Rethrowing with "throw error" resets the stack trace to this line.
                throw error;
            }
        }

        /// <summary>
        /// This is stopping point.
        /// </summary>
        protected override void OnStop()
        {
            // Nothing is disconnected here; the provider instance is local to OnStart.
            base.OnStop();
        }

        /// <summary>
        /// Secondary start point not taken by the Service Control Manager.
        /// </summary>
        /// <param name="args">Command line arguments</param>
        public void Start(string[] args)
        {
            // Lets the console host run the start logic without the Service Control Manager.
            this.OnStart(args);
        }
    }
}
