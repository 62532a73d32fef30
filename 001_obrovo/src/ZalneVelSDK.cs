/*
 * Wraps one VPN SDK instance behind blocking calls that return VpnSdkResultWl codes with a
 * message, for a caller that also receives connection status through ISdkEventsToCpp. The
 * constructor sets up Serilog, changes the process-wide HttpClient default timeout and TLS
 * options, builds the SDK and then attaches its event handlers. The handlers write authentication,
 * location-list and tap-driver status into fields that Login, GetCountriesAvailable and Connect
 * poll while they wait. Every wait uses one shared cancellation source, and exceptions are turned
 * into numeric codes by OnException. Callers construct the object, log in, then list locations or
 * connect; Uninit detaches the handlers and Dispose releases the SDK.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Serilog;
using Serilog.Events;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Runtime.Serialization.Json;
using System.Linq;
using System.Reflection;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using VpnSDK;
using VpnSDK.DTO;
using VpnSDK.Enums;
using VpnSDK.Interfaces;
using VpnSDK.Common.Interfaces;
using VpnSDK.Common.Settings;
using VpnSDK.TrafficOptimizer.DTO;
using VpnSDK.Common.Enums;
using VpnSDK.DnsMonitor.DTO;

namespace obrovo
{
  /// <summary>
  /// ZalneVelSDK class.
  /// </summary>
  public class ZalneVelSDK : IDisposable
  {
    /// Metadata keys to be passed to the server.
    [Flags]
    private enum MetadataFiltering
    {
      /// <summary>
      /// Each flag is a separate bit, so combinations add up: Ads and Trackers together give 2 | 4
      /// = 6, which SetAdsTrackersEnabled sends as the string "6".
      /// </summary>
      None = 0,
      SecurityFiltering = 1 << 0,
      AdsFiltering = 1 << 1,
      TrackersFiltering = 1 << 2,
      ParentalFiltering = 1 << 3
    }

    /// <summary>
    /// Created in the constructor and released in Dispose; every public method dereferences it
    /// without a null check.
    /// </summary>
    private ISDK sdk;

    /// <summary>
    /// Receives every connection status change forwarded by VpnConnectionStatusChanged.
    /// </summary>
    private ISdkEventsToCpp eventsToCpp;
    /// <summary>
    /// Written by ErrorRaised with the SystemException of the most recent SDK error.
    /// </summary>
    private Exception opException;

    /// <summary>
    /// With a null module handle this Win32 call fills the buffer with the path of the running
    /// executable; GetModulePath relies on that.
    /// </summary>
    [DllImport("Kernel32.dll", CharSet = CharSet.Unicode)]
    private static extern uint GetModuleFileName(IntPtr hModule, StringBuilder lpFilename, int nSize);

    /// <summary>
    /// Shared by every wait in this class; CancelWaitingAllTasks cancels it and swaps in a new
    /// source, so waits already running are aborted and later calls start with a fresh token.
    /// </summary>
    CancellationTokenSource cancelationSrc = new CancellationTokenSource();

    /// <summary>
    /// These three fields are set by the event handlers on SDK threads and read by the polling
    /// loops in the public methods.
    /// </summary>
    OperationStatus tapOperationStatus = OperationStatus.Unknown;
    AuthenticationStatus authStatus = AuthenticationStatus.Unknown;
    RefreshLocationListStatus locationListStatus = RefreshLocationListStatus.Unknown;

    /// <summary>
    /// Seeded from a new GUID's hash so that instances created at the same moment do not pick the
    /// same location sequence in getLocation.
    /// </summary>
    Random random = new Random(Guid.NewGuid().GetHashCode());

    /// <summary>
    /// Location codes passed to the last Connect; VpnConnectionStatusChanged checks them on
    /// disconnect and then empties them.
    /// </summary>
    protected string connectedLocation = "";
    protected string connectedProxyLocation = "";

    /// <summary>
    /// Any failure during setup is logged through OnException and rethrown. The handlers are
    /// attached only after the SDK has been built successfully, so a failed constructor leaves no
    /// handlers behind.
    /// </summary>
    public ZalneVelSDK(string apiKey, string authToken, string appName, string tapDeviceDescription, bool bEnableLogs, ISdkEventsToCpp eventsToCpp)
    {
      try
      {
        this.eventsToCpp = eventsToCpp;

        LoggerConfiguration svcLoggerConfig = new LoggerConfiguration();
        // With logging disabled the level is Fatal and no file sink is added, so almost nothing is
        // written.
        svcLoggerConfig = bEnableLogs ? svcLoggerConfig.MinimumLevel.Verbose() : svcLoggerConfig.MinimumLevel.Fatal();
        svcLoggerConfig = svcLoggerConfig.Enrich.FromLogContext();

        if (bEnableLogs)
        {
          string svcLogFile = Path.Combine(
              Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData),
              "BDLogging",
              "bdvpnservice",
              "bdvpnservice"
          );

          // The process id goes into the file name, so separate processes write separate logs; the
          // size cap is 1073741824 bytes, that is 1 GiB.
          svcLogFile = svcLogFile + Process.GetCurrentProcess().Id + ".bdvpninteropwl.log";
          svcLoggerConfig = svcLoggerConfig.WriteTo.File(svcLogFile, LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss.fff} [{Level:w3}] ({SourceContext}) {Message}{NewLine}{Exception}", fileSizeLimitBytes: 1073741824L);
        }

        // This replaces the global Serilog logger, so every Log call in the process uses this
        // configuration from here on.
        Log.Logger = svcLoggerConfig.CreateLogger();

        // Customize timeout on HttpClient
        try
        {
          // The private static field is reached by reflection. If the runtime lacks it, GetField
          // returns null, the next line throws, the empty catch swallows the error and the timeout
          // stays unchanged. A change affects HttpClient instances that do not set their own
          // Timeout.
          FieldInfo fieldDefaultTimeout = typeof(System.Net.Http.HttpClient).GetField("defaultTimeout", BindingFlags.NonPublic | BindingFlags.Static);
          TimeSpan tsOldTimeout = (TimeSpan)fieldDefaultTimeout.GetValue(null);
          fieldDefaultTimeout.SetValue(null, TimeSpan.FromSeconds(30));
          TimeSpan tsNewTimeout = (TimeSpan)fieldDefaultTimeout.GetValue(null);
          Log.Information("Modified HttpClient timeout from {Old} sec to {New} sec", tsOldTimeout.TotalSeconds, tsNewTimeout.TotalSeconds);
        }
        catch (Exception) { }

        // Enable TLSv1.2
        try
        {
          // The protocol set is changed only when the TLS 1.2 bit is absent; a value that already
          // includes it is left untouched.
          SecurityProtocolType oldOptions = ServicePointManager.SecurityProtocol;
          // .net 4.0+ : add TLSv1.2 and TLSv1.3
          if ((oldOptions & SecurityProtocolType.Tls12) == 0)
          {
            bool bUseFallback = false; // fallback before .net 4.5
            try
            {
              // If the runtime rejects the combined value, the catch sets the flag and the block
              // below falls back to TLS 1.2 alone.
              ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12 | (SecurityProtocolType)0x3000; // tls12 (0xc00) | tls13 (0x3000)
            }
            catch (Exception) { bUseFallback = true; }

            if (bUseFallback)
            {
              // make it at least use tls
              ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            }

            Log.Information("Modified ssl protocol options ftom {0} to {1}", oldOptions, ServicePointManager.SecurityProtocol);
          }

        }
        catch (Exception) { }

        // Prefers the Wintun adapter and passes on the adapter description given by the caller.
        OpenVpnConfiguration openVpnConfiguration = new OpenVpnConfiguration
        {
          PreferredTapAdapter = VpnSDK.Private.OpenVpn.Enums.OpenVpnTapAdapter.Wintun,
          TapDeviceDescription = tapDeviceDescription
        };

        // Fix for TCP truncated connection closed abruptly
        openVpnConfiguration.ConfigurationFileOptions["hand-window"] = new string[] { "30" };

        // Server information is cached for one day, and authentication uses the tokens passed to
        // Login.
        sdk = new SDKBuilder<ISDK>()
          .SetApiKey(apiKey)
          .SetAuthenticationToken(authToken)
          .SetApplicationName(appName)
          .SetRunInUserspace(false)  // Needed for Zoom
          .SetOpenVpnConfiguration(openVpnConfiguration)
          .SetServerListCache(TimeSpan.FromDays(1))
          .SetTokenBasedAuthentication(true)
          .Create();

        // Empty lists are set up front so that the split-tunnel setters can read Count on the
        // opposite list without a null check.
        sdk.SplitTunnelAllowedDomains = new List<SplitTunnelDomain>();
        sdk.SplitTunnelAllowedApps = new List<SplitTunnelApp>();
        sdk.SplitTunnelMode = SplitTunnelMode.Disabled;
      }
      catch (Exception e)
      {
        // Only the logging done by OnException is wanted here; the bare throw keeps the original
        // stack trace.
        OnException(e, out string message);
        throw;
      }
      RegisterCallbacks();
    }

    /// <summary>
    /// Detaches the handlers but leaves the SDK instance alive; only Dispose releases it.
    /// </summary>
    public void Uninit()
    {
      Log.Information("Uninit");
      UnregisterCallbacks();
    }

    /// <summary>
    /// UnregisterCallbacks removes exactly these six handlers, so adding a handler here also means
    /// removing it there.
    /// </summary>
    private void RegisterCallbacks()
    {
      sdk.AuthenticationStatusChanged += AuthenticationStatusChanged;
      sdk.ErrorRaised += ErrorRaised;
      sdk.TapDeviceInstallationStatusChanged += TapDeviceInstallationStatusChanged;
      sdk.LocationsRefreshStatusChanged += LocationsRefreshStatusChanged;
      sdk.VpnConnectionStatusChanged += VpnConnectionStatusChanged;
      sdk.BeforeConnectionStateFiltersApplied += BeforeConnectionStateFiltersApplied;
    }

    private void UnregisterCallbacks()
    {
      sdk.AuthenticationStatusChanged -= AuthenticationStatusChanged;
      sdk.ErrorRaised -= ErrorRaised;
      sdk.TapDeviceInstallationStatusChanged -= TapDeviceInstallationStatusChanged;
      sdk.LocationsRefreshStatusChanged -= LocationsRefreshStatusChanged;
      sdk.VpnConnectionStatusChanged -= VpnConnectionStatusChanged;
      sdk.BeforeConnectionStateFiltersApplied -= BeforeConnectionStateFiltersApplied;
    }

    private void BeforeConnectionStateFiltersApplied(ISDK sender, ConnectionStatus args)
    {
        // The kill switch is turned on just before the Connected state's filters are applied. That
        // is the point where SetKillSwitch accepts enabling, because the SDK is connecting or
        // connected. Its result is ignored.
        if (args == ConnectionStatus.Connected)
        {
            SetKillSwitch(true, out string message);
        }
    }

    private void LocationsRefreshStatusChanged(ISDK sender, RefreshLocationListStatus args)
    {
      Log.Information("Location list status changed to {0}", args);
      // Ends the 100 ms polling loops in GetCountriesAvailable and Connect once the status stops
      // being InProgress.
      locationListStatus = args;
    }

    /// <summary>
    /// Every status change is forwarded. On Disconnected, it also checks whether the codes used by
    /// the last Connect still resolve, and reports LocationInMaintainance if either is gone. With
    /// both missing the message reads "Location de not found, Location us not found".
    /// </summary>
    private void VpnConnectionStatusChanged(ISDK sender, ConnectionStatus previous, ConnectionStatus current)
    {
      DisconnectError disconnectError = DisconnectError.None;
      string message = "";

      if (current == ConnectionStatus.Disconnected)
      {
        // Check if connected locations still exist
        if (sdk.Locations != null && sdk.Locations.Count > 0)
        {
          // getLocation returns null only when nothing matches, so its random pick matters not
          // here; the call serves only as an existence test.
          if (connectedLocation.Length > 0 && getLocation(connectedLocation) == null)
          {
            disconnectError = DisconnectError.LocationInMaintainance;
            message = String.Format("Location {0} not found", connectedLocation);
          }
          if (connectedProxyLocation.Length > 0 && getLocation(connectedProxyLocation) == null)
          {
            if (message.Length > 0)
            {
              message += ", ";
            }
            message += String.Format("Location {0} not found", connectedProxyLocation);
            disconnectError = DisconnectError.LocationInMaintainance;
          }
        }
        if (message.Length > 0)
        {
          Log.Error(message);
        }
        // Clearing the codes stops a later disconnect that follows no Connect from rechecking
        // stale codes.
        connectedLocation = "";
        connectedProxyLocation = "";
      }
      eventsToCpp.OnVpnConnectionStatusChanged(previous, current, disconnectError, message);
    }

    /// <summary>
    /// Cancels waiting all tasks
    /// </summary>
    /// <returns></returns>
    public VpnSdkResultWl CancelWaitingAllTasks()
    {
      try
      {
        if (cancelationSrc != null)
          cancelationSrc.Cancel();
        cancelationSrc = new CancellationTokenSource();        
      }
      catch (Exception e)
      {
        return OnException(e, out string message);
      }
      return VpnSdkResultWl.Ok;
    }

  #region Notification Handlers

  private void TapDeviceInstallationStatusChanged(ISDK sender, OperationStatus status)
    {
        Log.Information("Tap device installation status changed to {0}", status);
        // Only recorded and logged; none of the methods shown wait on this value.
        tapOperationStatus = status;
    }

    private void ErrorRaised(ISDK sender, ISDKError args)
    {
      // The type checks are independent, so an error matching more than one subtype is logged once
      // for each match.
      if ((args as ConnectionError) != null)
        Log.Error("ErrorRaised: Connection error {0}", (args as ConnectionError).Ip);
      if ((args as ApiProxyError) != null)
        Log.Error("ErrorRaised: Proxy error {0}", args);
      if ((args as ApiHttpError) != null)
        Log.Error("ErrorRaised: Http error {0}, status code {1}, request uri {2}", args, (args as ApiHttpError)?.HttpResponse?.StatusCode, (args as ApiHttpError)?.RequestUri);
      opException = args.SystemException;
      Log.Error("ErrorRaised: Expcetion {0}", args.SystemException);
    }

    private void AuthenticationStatusChanged(ISDK sender, AuthenticationStatus args)
    {
        Log.Information("Authentication status changed to {0}", args);
        // Login spins on this value while it is InProgress.
        authStatus = args;
    }

    #endregion Notification Handlers
    /// <summary>
    /// Turns an exception into a result code and sets message. The message is overwritten by each
    /// recursive call, so it ends up holding the deepest inner exception's message. For an
    /// AggregateException the first non-Ok code among the inner exceptions is returned.
    /// </summary>
    private VpnSdkResultWl OnException(Exception e, out string message)
    {
      message = e.Message;
      VpnSdkResultWl code = VpnSdkResultWl.Exception;
      if (e is AggregateException aggregateException)
      {
        VpnSdkResultWl resultCode = VpnSdkResultWl.Ok;
        foreach (Exception ex in aggregateException.InnerExceptions)
        {
          VpnSdkResultWl innerCode = OnException(ex, out message);
          if (resultCode == VpnSdkResultWl.Ok)
            resultCode = innerCode;
        }
        return resultCode;
      }

      if (e is SocketException se)
      {
        // The socket error number is used as the code unchanged; SocketError.TimedOut, for
        // example, gives 10060.
        code = (VpnSdkResultWl)se.SocketErrorCode;
      }
      else if (e is InvalidAccountException ie && ie.AccountStatus != null)
      {
        // An account status of 1 gives 741 and 2 gives 742; the offset is fixed at 740.
        code = (VpnSdkResultWl)((int)ie.AccountStatus.Value - 1 + 741);
      }
      else if (e is BaseSDKException sdkException)
      {
        // An SDK error type of 0 gives 701 and 3 gives 704.
        code = (VpnSdkResultWl)((int)sdkException.Type + 1 + 700);
      }
      else if (e.GetType().Name == "VpnApiException")
      {
        // Matched by type name alone, and the Error property is read by reflection; an Error value
        // of 5 gives 805.
        code = (VpnSdkResultWl)((int)e.GetType().GetProperty("Error").GetValue(e) + 800);
      }
      else if (e is OperationCanceledException)
      {
        code = VpnSdkResultWl.OperationCanceled;
      }
      
      if (code != VpnSdkResultWl.Exception)
        Log.Error("'{Type} ({TypeCode})', message '{Message}'", e.GetType(), code, e.Message);
      else
        Log.Error("'{Type}', message '{Message}'", e.GetType(), e.Message);

      // A specific inner code replaces the outer one, but not when the outer code is
      // ApiAuthenticationError and not when the inner code is one of the generic ones listed.
      if (e.InnerException != null)
      {
        VpnSdkResultWl innerCode = OnException(e.InnerException, out message);
        if ((innerCode != VpnSdkResultWl.Exception)
            && (innerCode != VpnSdkResultWl.NoneAPIException)
            && (innerCode != VpnSdkResultWl.UnknownApiError)
            && (innerCode != VpnSdkResultWl.UnknownAPIException)
            && (code != VpnSdkResultWl.ApiAuthenticationError)
        )
          return innerCode;
      }

      return code;
    }

    /// <summary>
    /// Returns Ok at once if already authenticated. Otherwise it clears the status and waits up to
    /// WaitTimeMs for the login task, then polls every 10 ms until the handler moves the status off
    /// InProgress. The task's own result is not examined: any status the handler reports, other
    /// than Unknown, counts as Ok.
    /// </summary>
    public VpnSdkResultWl Login(string accessToken, string refreshToken, out string message)
    {
      try
      {
          message = "";
          if (authStatus == AuthenticationStatus.Authenticated)
          {
              return VpnSdkResultWl.Ok;
          }
          authStatus = AuthenticationStatus.Unknown;
          Log.Information("Logging with tokens");
          Task<AuthenticationResult> task = sdk.LoginWithAuthTokens(accessToken, refreshToken);
          // Wait returns false on timeout but throws if the shared token is cancelled; the catch
          // maps that to OperationCanceled.
          if (task.Wait(Constants.WaitTimeMs, cancelationSrc.Token))
          {
              while (authStatus == VpnSDK.Enums.AuthenticationStatus.InProgress)
              {
                  Task.Delay(10, cancelationSrc.Token).Wait();
              }
          }
          else
          {
              return VpnSdkResultWl.TaskTimeout;
          }
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
      return (authStatus != VpnSDK.Enums.AuthenticationStatus.Unknown) ? VpnSdkResultWl.Ok : VpnSdkResultWl.Error;
    }

    public bool IsLoggedIn()
    {
        // Reflects only the last status the handler reported, not a fresh query to the SDK.
        return (authStatus == VpnSDK.Enums.AuthenticationStatus.Authenticated);
    }

    /// <summary>
    /// Refreshes the server list when it is missing or holds at most one entry, then appends
    /// matching locations to serversList. A null serversList only refreshes, which is how Connect
    /// uses it. The caller's list is appended to, never cleared.
    /// </summary>
    public VpnSdkResultWl GetCountriesAvailable(VpnSDK.Enums.NetworkConnectionType protocol, List<Location> serversList, out string message)
    {
      try
      {    
        message = "";
        if (sdk.Locations == null || sdk.Locations.Count <= 1)
        {
          // Set before the refresh starts, so the loop below keeps waiting until the handler
          // reports a different status.
          locationListStatus = RefreshLocationListStatus.InProgress;
          Task task = sdk.RefreshServerInfo();

          // Wait for the third party action to be done
          if (!task.Wait(Constants.WaitTimeMs, cancelationSrc.Token))
          {
            return VpnSdkResultWl.TaskTimeout;
          }
        }

        // This catches a cancellation that arrives after the wait finished; a cancellation during
        // the wait throws instead.
        if (cancelationSrc.IsCancellationRequested)
          return VpnSdkResultWl.Error;

        if (sdk.Locations.Count <= 1)
        {
          // wait for locations to be downloaded
          int nMaxWaitMSec = Constants.WaitTimeMs / 100;
          while (nMaxWaitMSec > 0)
          {
            if (locationListStatus != RefreshLocationListStatus.InProgress)
              break;
            nMaxWaitMSec --;
            Task.Delay(100, cancelationSrc.Token).Wait();
          }
        }

        if (serversList != null)
        {          
          foreach (ILocation location in sdk.Locations)
          {
            if (location.AvailableProtocols != null)
            {
              // AllProtocols accepts every location that has a protocol list; locations whose list
              // is null are skipped either way.
              if (protocol == VpnSDK.Enums.NetworkConnectionType.AllProtocols || location.AvailableProtocols.Contains(protocol))
              {
                Location l;
                l.CityCode = location.Id;
                l.CityName = location.City;
                l.CountryCode = location.CountryCode;
                // Locations that are not IRegion are reported with a load of 0.
                l.Load = (location as VpnSDK.Interfaces.IRegion)?.Load ?? 0;
                serversList.Add(l);
              }
            }
          }
        }
        return VpnSdkResultWl.Ok;
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
    }

    /// <summary>
    /// Gets sdk interface
    /// </summary>
    /// <returns></returns>
    public ISDK SDK()
    {
      // Callers can change SDK settings directly through this, bypassing this class's state
      // fields.
      return sdk;
    }

    /// <summary>
    /// Loads the certificate file and compares its simple name, trimmed and case-sensitive, with
    /// the expected value. On a match it adds the certificate to the machine's TrustedPublisher
    /// store, which needs write access to that store. On a mismatch the store is left untouched and
    /// false is returned.
    /// </summary>
    static bool InstallCertificate(string cerFileName, string expectedIssuedTo)
    {
      System.Security.Cryptography.X509Certificates.X509Certificate2 certificate = new System.Security.Cryptography.X509Certificates.X509Certificate2(cerFileName);
      if (certificate.GetNameInfo(System.Security.Cryptography.X509Certificates.X509NameType.SimpleName, false)
        .Trim().Equals(expectedIssuedTo.Trim()))
      {
        System.Security.Cryptography.X509Certificates.X509Store Store =
          new System.Security.Cryptography.X509Certificates.X509Store(System.Security.Cryptography.X509Certificates.StoreName.TrustedPublisher, System.Security.Cryptography.X509Certificates.StoreLocation.LocalMachine);
        Store.Open(System.Security.Cryptography.X509Certificates.OpenFlags.ReadWrite);
        Store.Add(certificate);
        Store.Close();
        return true;
      }
     return false;
    }
    private string GetModulePath()
    {
      // The buffer holds 1024 characters; the result is the executable's directory, not its full
      // path.
      StringBuilder builder = new StringBuilder(1024);
      GetModuleFileName(IntPtr.Zero, builder, builder.Capacity);
      return Path.GetDirectoryName(builder.ToString());
    }
    /// <summary>
    /// The SDK logout runs only when a user is present; with no user it returns Ok at once. After
    /// the wait, Ok means the status is still Unknown, that is, no handler reported another status
    /// in the meantime.
    /// </summary>
    public VpnSdkResultWl Logout(out string message)
    {
      try
      {
        message = "";
        if (sdk.User != null)
        {
          authStatus = AuthenticationStatus.Unknown;
          Task task = sdk.Logout();

          // Wait for the third party action to be done
          if (!task.Wait(Constants.WaitTimeMs, cancelationSrc.Token))
          {
            return VpnSdkResultWl.TaskTimeout;
          }
        }
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
      return (authStatus == AuthenticationStatus.Unknown) ? VpnSdkResultWl.Ok : VpnSdkResultWl.Error;
    }

    /// <summary>
    /// Disabling is always applied. Enabling is applied only while the SDK is connected or
    /// connecting; otherwise nothing changes and Ok is still returned. When the value already
    /// matches, no write is made.
    /// </summary>
    public VpnSdkResultWl SetKillSwitch(bool bEnabled, out string message)
    {
      try
      {
        message = "";
        // Avoid entering kill switch before the connection is active, otherwise openConnection will receive error 9
        // Avoid setting AllowOnlyVPNConnectivity = false while disconnecting, otherwise disconnect cmd line command will result in 'Private leaked'
        if (!bEnabled || sdk.IsConnected || sdk.IsConnecting)
        {
          if (sdk.AllowOnlyVPNConnectivity != bEnabled)
          {
            Log.Information("Set AllowOnlyVPNConnectivity to {0}", bEnabled);
            sdk.AllowOnlyVPNConnectivity = bEnabled;
          }
          else
          {
            Log.Information("AllowOnlyVPNConnectivity is already {0}", bEnabled);
          }
        }
        else
        {
          Log.Information("Do not change AllowOnlyVPNConnectivity");
        }
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
      return VpnSdkResultWl.Ok;
    }

    public VpnSdkResultWl GetKillSwitch(ref bool bEnabled, out string message)
    {
      try
      {
        message = "";
        // Reads the live SDK flag rather than any cached copy.
        bEnabled = sdk.AllowOnlyVPNConnectivity;
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
      return VpnSdkResultWl.Ok;
    }

    public VpnSdkResultWl setUseSystemProxy(bool bUseProxy)
    {
        return VpnSdkResultWl.Ok;
    }

    /// <summary>
    /// Turns split tunnelling off only when both the new domain list and the current app list are
    /// empty. Otherwise the domain list is replaced, and each domain includes its subdomains. With
    /// no domains but some apps, an empty domain list is stored and the mode set by the apps stays
    /// as it is. A null list throws, and the catch returns the mapped code.
    /// </summary>
    public VpnSdkResultWl SetSplitTunnelingDomains(List<string> domains, out string message)
    {
      try
      {
        message = "";
        if (domains.Count == 0 && sdk.SplitTunnelAllowedApps.Count == 0)
        {
            // split tunneling disabled
            Log.Information("SplitTunnelMode = disabled, clear domains");
            sdk.IsSplitTunnelEnabled = false;
            sdk.SplitTunnelAllowedDomains?.Clear();
            sdk.SplitTunnelMode = SplitTunnelMode.Disabled;
            return VpnSdkResultWl.Ok;
        }

        List<SplitTunnelDomain> list = new List<SplitTunnelDomain>();
        if (domains.Count > 0)
        {
            Log.Information("SplitTunnelMode = enabled, add domains");
            sdk.IsSplitTunnelEnabled = true;
            sdk.SplitTunnelMode = SplitTunnelMode.Enabled;
            foreach (var domain in domains)
            {
                SplitTunnelDomain splitTunnelDomain = new SplitTunnelDomain(domain, false);
                splitTunnelDomain.IncludeAllSubdomains = true;
                list.Add(splitTunnelDomain);
            }
        }
        sdk.SplitTunnelAllowedDomains = list;
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
      return VpnSdkResultWl.Ok;
  }

  /// <summary>
  /// Mirrors SetSplitTunnelingDomains for applications. Each entry is named after the file without
  /// its extension, so "C:\Apps\tool.exe" becomes "tool" with the full path kept.
  /// </summary>
  public VpnSdkResultWl SetSplitTunnelingApps(List<string> apps, out string message)
    {
      try
      {
        message = "";
        if (apps.Count == 0 && sdk.SplitTunnelAllowedDomains.Count == 0)
        {
            // split tunneling disabled
            Log.Information("SplitTunnelMode = disabled, clear apps");
            sdk.SplitTunnelAllowedApps?.Clear();
            sdk.IsSplitTunnelEnabled = false;
            sdk.SplitTunnelMode = SplitTunnelMode.Disabled;
            return VpnSdkResultWl.Ok;
        }

        List<SplitTunnelApp> list = new List<SplitTunnelApp>();
        if (apps.Count > 0)
        {
            Log.Information("SplitTunnelMode = enabled, add apps list");
            sdk.IsSplitTunnelEnabled = true;
            sdk.SplitTunnelMode = SplitTunnelMode.Enabled;
            foreach (var app in apps)
            {
                list.Add(new SplitTunnelApp(Path.GetFileNameWithoutExtension(app), app));
            }
        }
        sdk.SplitTunnelAllowedApps = list;
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
      return VpnSdkResultWl.Ok;
    }

    /// <summary>
    /// "bestavailable" is matched as an exact Id. Any other code is compared with the lowercased Id
    /// and country code of each location, so only a lowercase code can match. Matches that are not
    /// IRegion are logged and left out. One match is picked at random: with three cities under one
    /// country code, each has a one-in-three chance.
    /// </summary>
    private ILocation getLocation(string id)
    {
      if(id == "bestavailable")
      {
        return sdk.Locations.FirstOrDefault(o => o.Id == id);
      }

      List<IRegion> list = new List<IRegion>();
      foreach (var location in sdk.Locations)
      {
        if (location.Id.ToLower() == id || location.CountryCode.ToLower() == id)
        {
          if (location as IRegion != null)
            list.Add(location as IRegion);
          else
            Log.Error("Item {Id} is not region", location.Id);
        }
      }

      if (list.Count > 1)
      {
        // If multiple locations, order by load
        list.OrderBy(x => x.Load);
      }
      return ((list.Count > 0) ? list[random.Next(0, list.Count)] : null);
    }

    /// <summary>
    /// Disable or enable ads trackers blocking in the connection
    /// </summary>
    /// <param name="bAds">Enable DNS Filtering ADS.</param>
    /// <param name="bTrackers">Enable DNS Filtering TRACKERS.</param>
    /// <param name="message">Error message for fail connection.</param>
    /// <returns>task execution result 0 success 1 fail</returns>
    public VpnSdkResultWl SetAdsTrackersEnabled(bool bAds, bool bTrackers, out string message)
    {
      try
      {
        message = "";

        DnsFilteringMode dnsFilteringMode = (bAds | bTrackers) ? DnsFilteringMode.Enabled : DnsFilteringMode.Disabled;
        Log.Information("Set ads trackers (DnsFilteringMode) mode = {0}", dnsFilteringMode);
        sdk.DnsFilterMode = dnsFilteringMode;
        Log.Information("Value of DnsFilteringMode read = {0}", sdk.DnsFilterMode);

        if (bAds | bTrackers)
        {
          Dictionary<string, string> dictionary = new Dictionary<string, string>();

          MetadataFiltering meta = MetadataFiltering.None;
          if (bAds) meta |= MetadataFiltering.AdsFiltering;
          if (bTrackers) meta |= MetadataFiltering.TrackersFiltering;

          // The flag sum is sent as a decimal string, for example "2" for ads only.
          string dnsMetaValue = ((int)meta).ToString();
          dictionary.Add("bd_device_opts", dnsMetaValue);
          string clientId = "";

          try
          {
            // The file is looked for next to the executable; a read failure is logged and the
            // metadata is saved without a client id.
            clientId = System.IO.File.ReadAllText(System.IO.Path.Combine(GetModulePath(), "bdnc.client_id"));
          }
          catch (System.Exception ex)
          {
            Log.Error("Exception reading bdnc.client_id {0}", ex.ToString());
          }
          if (clientId.Length > 0)
          {
            // Trailing or leading spaces and line breaks in the file are dropped, so a file ending
            // in a newline still gives a clean id.
            clientId = clientId.Trim(new char[] { ' ', '\n', '\t', '\r' });
            dictionary.Add("bd_client_id", clientId);
          }

          Task<bool> task = sdk.SaveAccountMetadata(dictionary);
          var taskResult = task.Wait(Constants.WaitTimeConnectMs, cancelationSrc.Token);
          Log.Information("SaveAccountMetadata({0}) result = {1}", dictionary.Count, taskResult ? (task.Result ? "success" : "failed") : "timeout");
          if (!taskResult)
          {
            return VpnSdkResultWl.TaskTimeout;
          }
          else if (!task.Result)
          {
            return VpnSdkResultWl.Error;
          }
        }
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
      return VpnSdkResultWl.Ok;
    }

    /// <summary>
    /// Used only to filter locations while fetching the list. Both OpenVPN variants map to one
    /// type, and Automatic or any unlisted value maps to AllProtocols.
    /// </summary>
    private VpnSDK.Enums.NetworkConnectionType GetNetworkConnectionType(Protocol protocol)
    {
      switch (protocol)
      {
        case Protocol.Wireguard:
          return VpnSDK.Enums.NetworkConnectionType.Wireguard;
        case Protocol.IKEv2:
          return VpnSDK.Enums.NetworkConnectionType.RasProtocol;
        case Protocol.OpenVpnUdp:
        case Protocol.OpenVpnTcp:
          return VpnSDK.Enums.NetworkConnectionType.OpenVpnProtocol;
          default:
          return VpnSDK.Enums.NetworkConnectionType.AllProtocols;
      }
    }

    /// <summary>
    /// Makes sure a location list exists and resolves the exit location plus an optional proxy for
    /// double hop. It then builds an ordered list of protocol configurations and applies leak, LAN,
    /// split-tunnel and optimizer settings. It records the codes, starts the connection and waits
    /// up to WaitTimeConnectMs.
    /// </summary>
    public VpnSdkResultWl Connect(
      string locationCode,
      string proxyCode,
      Protocol protocol,
      Cipher openVpnCipher,
      bool blockLocalNetwork,
      List<string> splitApps,
      List<string> splitDomains,
      List<string> optimizedApps,
      out string message
  )
    {
      try
      {
        message = "";
        if (sdk.Locations == null || sdk.Locations.Count <= 1)
        {
          // With no refresh underway the list is fetched here and that call's result is ignored;
          // with one underway, this method polls the way GetCountriesAvailable does.
          if(locationListStatus != RefreshLocationListStatus.InProgress)
          {
            Log.Information("Location list not found, get it now");
            GetCountriesAvailable(GetNetworkConnectionType(protocol), null, out message);
          }
          else
          {
            Log.Information("Waiting for location list to be fetched");
            int nMaxWaitMSec = Constants.WaitTimeMs / 100;
            while (nMaxWaitMSec > 0)
            {
              if (locationListStatus != RefreshLocationListStatus.InProgress)
                break;
              nMaxWaitMSec--;
              Task.Delay(100, cancelationSrc.Token).Wait();
            }
          }
          Log.Information("Finished waiting, found {0} locations", sdk.Locations == null ? 0 : sdk.Locations.Count);

        }
        // "auto" and the empty string both become the "bestavailable" location.
        if(locationCode == "auto" || locationCode == "")
        {
          locationCode = "bestavailable";
        }
        ILocation locationEntry = getLocation(locationCode);
        if (locationEntry == null)
        {
          message = String.Format("Location {0} not found", locationCode);
          Log.Error(message);
          return VpnSdkResultWl.LocationNotFound;
        }

        ILocation locationProxyEntry = null;
        if(proxyCode == "auto")
        {
          proxyCode = "bestavailable";
        }

        // An empty proxy code means single hop. IKEv2 rejects double hop before any lookup is
        // done.
        if (proxyCode.Length > 0)
        {
          if(protocol == Protocol.IKEv2)
          {
            Log.Error("Double hop not supported for IKEv2");
            return VpnSdkResultWl.DoubleHopNotSupported;
          }

          locationProxyEntry = getLocation(proxyCode);
          if (locationProxyEntry == null)
          {
            message = String.Format("Location {0} not found", proxyCode);
            Log.Error(message);
            return VpnSdkResultWl.LocationNotFound;
          }
        }

        List<IConnectionConfiguration> list = new List<IConnectionConfiguration>();
        // For Automatic the list order is WireGuard, OpenVPN UDP, OpenVPN TCP, then IKEv2, and
        // IKEv2 only when there is no proxy. Automatic with a proxy therefore yields three
        // configurations.
        if (protocol == Protocol.Automatic || protocol == Protocol.Wireguard)
        {
            WireGuardConnectionConfigurationBuilder wireGuardConnectionConfigurationBuilder = new WireGuardConnectionConfigurationBuilder();
            wireGuardConnectionConfigurationBuilder.SetBlockUntunneledTraffic(blockLocalNetwork);
            if (locationProxyEntry != null)
            {
                wireGuardConnectionConfigurationBuilder.SetDoubleHopSettings(true, locationProxyEntry, locationEntry);
                // The MTU is set only for double-hop WireGuard.
                wireGuardConnectionConfigurationBuilder.SetMtu(1500);
            }
            Log.Information("Added wireguard protocol");
            list.Add(wireGuardConnectionConfigurationBuilder.Build());
        }

        bool installed = sdk.IsTapDriverInstalled;

        if (protocol == Protocol.Automatic || protocol == Protocol.OpenVpnUdp)
        {
            OpenVpnConnectionConfigurationBuilder openVpnConnectionConfigurationBuilder = new OpenVpnConnectionConfigurationBuilder();
            // AES_256_CBC selects Aes256Cbc, and every other cipher value selects Aes128Cbc;
            // scrambling is turned on only for AES_128_CBC_SCRAMBLE.
            openVpnConnectionConfigurationBuilder.SetCipher((openVpnCipher == Cipher.AES_256_CBC) ? OpenVpnCipherType.Aes256Cbc : OpenVpnCipherType.Aes128Cbc);
            openVpnConnectionConfigurationBuilder.SetScramble(openVpnCipher == Cipher.AES_128_CBC_SCRAMBLE);
            openVpnConnectionConfigurationBuilder.SetNetworkProtocol(NetworkProtocolType.Udp);
            if (locationProxyEntry != null)
            {
                openVpnConnectionConfigurationBuilder.SetDoubleHopSettings(true, locationProxyEntry, locationEntry);
            }
            Log.Information("Added openvpn udp protocol");
            list.Add(openVpnConnectionConfigurationBuilder.Build());
        }

        if (protocol == Protocol.Automatic || protocol == Protocol.OpenVpnTcp)
        {
            OpenVpnConnectionConfigurationBuilder openVpnConnectionConfigurationBuilder = new OpenVpnConnectionConfigurationBuilder();
            openVpnConnectionConfigurationBuilder.SetCipher((openVpnCipher == Cipher.AES_256_CBC) ? OpenVpnCipherType.Aes256Cbc : OpenVpnCipherType.Aes128Cbc);
            openVpnConnectionConfigurationBuilder.SetScramble(openVpnCipher == Cipher.AES_128_CBC_SCRAMBLE);
            openVpnConnectionConfigurationBuilder.SetNetworkProtocol(NetworkProtocolType.Tcp);
            if (locationProxyEntry != null)
            {
                openVpnConnectionConfigurationBuilder.SetDoubleHopSettings(true, locationProxyEntry, locationEntry);
            }
            Log.Information("Added openvpn tcp protocol");
            list.Add(openVpnConnectionConfigurationBuilder.Build());
        }
        if ((protocol == Protocol.Automatic && locationProxyEntry == null) || protocol == Protocol.IKEv2)
        {
          Log.Information("Added ikev2 protocol");
          RasConnectionConfigurationBuilder rasConnectionConfigurationBuilder = new RasConnectionConfigurationBuilder();
          rasConnectionConfigurationBuilder.SetConnectionType(NetworkConnectionType.RasProtocol);
          list.Add(rasConnectionConfigurationBuilder.Build());
        }

        sdk.DisableDNSLeakProtection = false;
        sdk.DisableIPv6LeakProtection = false;
        // Local adapters stay usable unless local blocking is asked for with no split entries.
        // blockLocalNetwork true with one split app still gives true.
        sdk.AllowLocalAdaptersWhenConnected = !blockLocalNetwork || splitApps.Count > 0 || splitDomains.Count > 0;

        // Apps are set before domains. With both new lists empty and old domains present, the apps
        // call sees domains and keeps the mode; then the domains call sees no apps and disables
        // split tunnelling. The return codes are ignored, and message holds the second call's
        // value.
        SetSplitTunnelingApps(splitApps, out message);
        SetSplitTunnelingDomains(splitDomains, out message);

        sdk.AllowLANTraffic = true;

        // The optimizer is configured only when apps are given; otherwise any earlier
        // configuration is left as it was.
        if (optimizedApps != null && optimizedApps.Count > 0)
        {
            TrafficOptimizerConfig toConfig = new TrafficOptimizerConfig();
            toConfig.PrioritizedApps = optimizedApps.ToArray();
            toConfig.PrioritizedAppsMaxBandwidth = 75;
            toConfig.IsEnabled = true;
            sdk.SetTrafficOptimizerConfig(toConfig);
        }

        Log.Information("sdk user is {0}, access token expire {1}, subscription expire {2} ", sdk.User?.EmailAddress, sdk.User?.AccessTokenExpiry, sdk.User?.SubscriptionExpiry);
        Log.Information("DnsFilterMode = {0} ", sdk?.DnsFilterMode);
 
        Log.Information("Splittunneling {0}, {1}, apps count {2}, domains count {3} ", sdk.IsSplitTunnelEnabled ? "enabled" : "disabled", sdk.SplitTunnelMode, sdk.SplitTunnelAllowedApps?.Count, sdk.SplitTunnelAllowedDomains?.Count);

        // The codes are stored before connecting, so the disconnect handler checks them even when
        // the attempt fails.
        connectedLocation = locationCode;
        connectedProxyLocation = proxyCode;

        Task task = sdk.Connect(locationEntry, list, cancelationSrc.Token);

        // Wait for the third party action to be done
        if (!task.Wait(Constants.WaitTimeConnectMs, cancelationSrc.Token))
        {
          CancelWaitingAllTasks();
          message = "Task timeout for Connect";
          Log.Error(message);
          return VpnSdkResultWl.TaskTimeout;
        }
          // Connection details are logged only when the SDK reports an active connection; Ok is
          // returned either way.
          if (sdk.ActiveConnectionInformation != null)
        {
          Log.Information("Connection: {0}, {1}, {8}, auto {2}, split tunneling {3}, ipv6 protected {4}, lan allowed {6}, dns protected {7}, kill switch {5} ",
            sdk.ActiveConnectionInformation.Location,
            sdk.ActiveConnectionInformation.ServerIp,
            sdk.ActiveConnectionInformation.IsAutomaticProtocolUsed,
            sdk.IsSplitTunnelEnabled,
            sdk.ActiveConnectionInformation.IsIPv6Protected,
            sdk.ActiveConnectionInformation.IsKillKwitchOn,
            sdk.ActiveConnectionInformation.IsLanTrafficAllowed,
            sdk.ActiveConnectionInformation.IsDnsProtected,
            sdk.ActiveConnectionInformation.Protocol
          );
        }
      }
      catch (Exception e)
      {
        var result = OnException(e, out message);
        Log.Error("Exception for connect: {0}", e.Message);
        return result;
      }
      return VpnSdkResultWl.Ok;
    }

    public VpnSdkResultWl InstallTapDriver(out string message)
    {
      try
      {
        message = "";
        Task<DriverInstallResult> task = sdk.InstallTapDriver();
        if (!task.Wait(Constants.WaitTimeMs, cancelationSrc.Token))
        {
          message = "Task timeout for InstallTapDriver";
          Log.Error(message);
          return VpnSdkResultWl.TaskTimeout;
        }
        // The driver result value is offset by 1000, so 0 gives 1000 and 2 gives 1002.
        return (VpnSdkResultWl)(task.Result + 1000);
      }
      catch (Exception e)
      {
          return OnException(e, out message);
      }
    }

    public VpnSdkResultWl UninstallTapDriver(out string message)
    {
      try
      {
        message = "";
        Task<DriverUninstallResult> task = sdk.UninstallTapDriver();
        if (!task.Wait(Constants.WaitTimeMs, cancelationSrc.Token))
        {
          message = "Task timeout for UninstallTapDriver";
          Log.Error(message);
          return VpnSdkResultWl.TaskTimeout;
        }
        // Same offset as installation: an uninstall result of 1 gives 1001.
        return (VpnSdkResultWl)(task.Result + 1000);
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
    }

    public VpnSdkResultWl UninstallSplitTunnelingDriver(out string message)
    {
      try
      {
        message = "";
        // A false from the SDK is reported as ConnectionError.
        return sdk.UninstallSplitTunnelDriverService(true) ? VpnSdkResultWl.Ok : VpnSdkResultWl.ConnectionError;
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
    }

    public VpnSdkResultWl StopSplitTunnelingDriver(out string message)
    {
      try
      {
        message = "";
        return sdk.StopSplitTunnelDriverService(true) ? VpnSdkResultWl.Ok : VpnSdkResultWl.ConnectionError;
      }
      catch (Exception e)
      {
        return OnException(e, out message);
      }
    }

    /// <summary>
    /// The finally block runs after every path, including a timeout. A return inside try or catch
    /// has already fixed its value, so a failure in the cleanup changes the returned code only when
    /// the try finished normally. message is an out parameter, though, so the caller still sees the
    /// cleanup's message.
    /// </summary>
    public VpnSdkResultWl Disconnect(bool bKeepKillSwitchEnabled, out string message)
    {
      VpnSdkResultWl result = VpnSdkResultWl.Ok;
      try
      {
        message = "";

        Task task = sdk.Disconnect();
        if (!task.Wait(Constants.WaitTimeMs, cancelationSrc.Token))
        {
          message = "Task timeout for Disconnect";
          Log.Error(message);
          return VpnSdkResultWl.TaskTimeout;
        }
      }
      catch (Exception e)
      {
        result = OnException(e, out message);
        Log.Error("Exception for disconnect: {0}", e.Message);
        return result;
      }
      finally
      {
        try
        {
          // Keeping the kill switch on leaves traffic blocked outside the tunnel after the
          // disconnect.
          if (!bKeepKillSwitchEnabled)
          {
            if (sdk.AllowOnlyVPNConnectivity)
            {
              Log.Information("Set AllowOnlyVPNConnectivity to false");
              sdk.AllowOnlyVPNConnectivity = false;
            }
            else
            {
              Log.Information("AllowOnlyVPNConnectivity is already false");
            }
          }
          else
          {
            Log.Information("Keep AllowOnlyVPNConnectivity the same");
          }

          // LAN traffic is allowed again after every disconnect, whatever the kill-switch choice.
          sdk.AllowLANTraffic = true;
        }
        catch (Exception ke)
        {
          result = OnException(ke, out message);
          Log.Error("Exception for post disconnect: {0}", ke.Message);
        }
      }

      return result;
    }

    public VpnSdkResultWl EnableDnsMonitor(bool enable)
    {
      VpnSdkResultWl result = VpnSdkResultWl.Ok;
      try
      {
        // A fresh configuration sets only IsEnabled; its other settings keep whatever defaults
        // DnsMonitoringConfig has.
        DnsMonitoringConfig dnsMonitorConfig = new DnsMonitoringConfig();
        dnsMonitorConfig.IsEnabled = enable;
        Log.Information("SetDnsMonitorConfig enabled = {0}", enable);
        sdk.SetDnsMonitorConfig(dnsMonitorConfig);
      }
      catch (Exception e)
      {
        return OnException(e, out string message);
      }
      return result;
    }
    #region IDisposable Support
    /// <summary>
    /// Makes repeated Dispose calls harmless; the SDK is released only once.
    /// </summary>
    private bool disposedValue = false; // To detect redundant calls

    /// <summary>
    /// No finalizer is declared, so this is reached only through Dispose with disposing true. Event
    /// handlers are detached only by Uninit, not here.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
      if (!disposedValue)
      {
        if (disposing)
        {
          sdk?.Dispose();
        }

        disposedValue = true;
      }
    }

    public void Dispose()
    {
      Dispose(true);
      // Skips finalization for this object, which is already cleaned up.
      GC.SuppressFinalize(this);
    }
    #endregion
  }
}
