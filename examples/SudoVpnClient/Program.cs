// Example COM client of DefaultVpnProvider: it creates the provider as BasicClassFactory does and
// calls ISudoVpnProvider with what its command line gives, printing what each call returns.
using System;
using System.IO;
using NorroFen.SudoVpnProviderExe;

namespace SudoVpnClient
{
    class Program
    {
        /// <summary>
        /// Exits with 2 when no token file is named; otherwise it runs every call in order and
        /// returns 0 whatever they did, because Call catches each call's exception.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("usage: SudoVpnClient.exe <token file> [protocol] [country] [region]");
                return 2;
            }
            // Trim removes leading and trailing whitespace, such as a final newline, before the
            // token is passed to every provider call.
            var token = File.ReadAllText(args[0]).Trim();
            // With only the token file given, configuration stays null, and Connect receives that
            // null.
            ISudoVpnConfiguration configuration = null;
            if (args.Length > 1)
            {
                // The protocol name is matched ignoring case. A name that Enum.Parse cannot match
                // throws ArgumentException here, outside Call, so the program ends before any
                // provider call. Country and region stay null when their arguments are absent.
                configuration = new SudoVpnConfiguration
                {
                    Protocol = (SudoVpnProtocol)Enum.Parse(typeof(SudoVpnProtocol), args[1], true),
                    Server = new SudoVpnServer { Country = args.Length > 2 ? args[2] : null, Region = args.Length > 3 ? args[3] : null }
                };
            }

            ISudoVpnProvider provider = new DefaultVpnProvider();
            Call("ListServers", () =>
            {
                foreach (var server in provider.ListServers(token, new ListServersOptions { CachePolicy = CachePolicy.RemoteOnly }))
                {
                    Console.WriteLine($"  {server.Country} {server.Region} load {server.Load}");
                }
            });
            Call("Connect", () => provider.Connect(token, configuration));
            Call("GetConnectionStatus", () => Console.WriteLine($"  {provider.GetConnectionStatus(token)}"));
            Call("GetConfiguration", () =>
            {
                var active = provider.GetConfiguration(token);
                Console.WriteLine(active == null ? "  none" : $"  {active.Protocol} {active.Server.Country} {active.Server.Region} {active.Server.IpAddress} load {active.Server.Load}");
            });
            Call("GetConnectedDate", () => Console.WriteLine($"  {provider.GetConnectedDate(token):u}"));
            // Each policy is set and then read back. The provider is left with the last value that
            // GetValues yields, and GetValues lists the enum's values sorted by their underlying
            // numbers.
            foreach (KillSwitchPolicy policy in Enum.GetValues(typeof(KillSwitchPolicy)))
            {
                Call("SetKillSwitchOptions " + policy, () =>
                {
                    provider.SetKillSwitchOptions(token, new KillSwitchOptions { KillSwitchPolicy = policy });
                    Console.WriteLine($"  read back: {provider.GetKillSwitchOptions(token).KillSwitchPolicy}");
                });
            }
            Call("Subscribe", () =>
            {
                var subscribed = provider.Subscribe(token, "SudoVpnClient", new StatusPrinter());
                Console.WriteLine(subscribed ? "  subscribed" : "  refused: the provider only takes COM objects, and this callback is a managed one");
            });
            // Status is read again after Disconnect, so the output shows its effect next to the
            // earlier reading.
            Call("Disconnect", () => provider.Disconnect());
            Call("GetConnectionStatus", () => Console.WriteLine($"  {provider.GetConnectionStatus(token)}"));
            return 0;
        }

        /// <summary>
        /// Prints the step's name and then runs it. An exception is printed as its type name and
        /// message and then swallowed, so a failing step never stops the steps after it.
        /// </summary>
        static void Call(string name, Action call)
        {
            Console.WriteLine(name + ":");
            try
            {
                call();
            }
            catch (Exception e)
            {
                Console.WriteLine($"  {e.GetType().Name}: {e.Message}");
            }
        }

        class StatusPrinter : IConnectionStatusCallback
        {
            public void OnStatusChanged(SudoVpnConnectionStatus status) => Console.WriteLine($"  status changed: {status}");
        }
    }
}
