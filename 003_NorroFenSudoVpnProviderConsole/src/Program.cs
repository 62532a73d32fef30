/*
 * Runs DebuggerService in one of two ways: in an interactive session Main starts it directly
 * through its public Start, waits for input, then stops it; otherwise it hands it to
 * ServiceBase.Run.
 */
using System;
using System.ServiceProcess;

namespace NorroFen.SudoVpnProviderConsole
{
    class Program
    {
        static void Main(string[] args)
        {
            // Outside an interactive session, as a deployed service, ServiceBase.Run hands the
            // service to the Service Control Manager.
            if (Environment.UserInteractive)
            {
                ServiceBase[] ServicesToRun;
                ServicesToRun = new ServiceBase[]
                {
                    new DebuggerService()
                };
                Console.WriteLine("Service running, press any key to stop");
                var service = (DebuggerService)ServicesToRun[0];
                // Start runs OnStart synchronously, which rethrows any connection error, so a
                // failed connect ends Main here before it waits for input.
                service.Start(null);
                Console.ReadLine();
                service.Stop();
            }
            else
            {
                ServiceBase.Run(new ServiceBase[] { new DebuggerService() });
            }
        }
    }
}
