/*
 * Manages this server's COM presence at install time and at run time. The static RegisterService
 * and Unregister methods write or delete machine-wide entries: an AppID key naming the Windows
 * service, one CLSID key per class pointing at that AppID, and the type library stored beside the
 * executable. At run time an instance sets process-wide COM security, registers a class factory
 * per class and keeps the returned cookies so that Dispose can revoke them. Program calls the
 * instance methods in the order InitializeSecurity, RegisterClass for each class, then Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Serilog;

namespace NorroFen.SudoVpnProviderExe
{
    class ComRegistration
    {
        /// <summary>
        /// Resolved once from the executing assembly's folder, so the .tlb file must sit next to
        /// the executable.
        /// </summary>
        static readonly string tlbPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "NorroFen.SudoVpnProviderExe.tlb");

        /// <summary>
        /// Holds the cookies from successful CoRegisterClassObject calls, in registration order.
        /// </summary>
        readonly List<int> registrationCookies = new List<int>();

        static Guid getClsId(Type cls)
        {
            var attr = (GuidAttribute)Attribute.GetCustomAttribute(cls, typeof(GuidAttribute));            
            if (attr == null)
            {
                throw new Exception(string.Format("Class {0} does not have a guid attribute.", cls));
            }
            return Guid.Parse(attr.Value);
        }

        /// <summary>
        /// Writes under HKEY_LOCAL_MACHINE, so it needs administrator rights. CreateSubKey opens
        /// keys that already exist, so a second run overwrites values rather than failing.
        /// </summary>
        public static void RegisterService(Type[] classes)
        {
            Log.Information("Registering server:");

            Guid appId = getClsId(typeof(Program));
            string appIdRegistryPath = string.Format(@"SOFTWARE\Classes\AppID\{0:B}", appId);
            using (var appIdKey = Registry.LocalMachine.CreateSubKey(appIdRegistryPath))
            {
                // LocalService tells COM to start the Windows service with this name in order to
                // activate the classes.
                appIdKey.SetValue("LocalService", Program.ServiceName);
                Log.Information("AppID: HKLM\\" + appIdRegistryPath);
            }

            foreach (var cls in classes)
            {
                Guid clsId = getClsId(cls);
                string clsIdRegistryPath = string.Format(@"SOFTWARE\Classes\CLSID\{0:B}", clsId);
                using (var clsIdKey = Registry.LocalMachine.CreateSubKey(clsIdRegistryPath))
                {
                    // Links each CLSID to the single AppID, written as a braced GUID.
                    clsIdKey.SetValue("AppID", appId.ToString("B"));
                }
                Log.Information("CLSID: HKLM\\" + clsIdRegistryPath);
            }

            TypeLib.Register(tlbPath);
        }

        /// <summary>
        /// Removes entries in the reverse order of registration: the type library first, then each
        /// CLSID, then the AppID.
        /// </summary>
        public static void Unregister(Type[] classes)
        {
            Log.Information("Unregistering server:");

            TypeLib.Unregister(tlbPath);

            foreach (var cls in classes)
            {
                Guid clsId = getClsId(cls);
                string clsIdRegistryPath = string.Format(@"SOFTWARE\Classes\CLSID\{0:B}", clsId);
                // Passing false for throwOnMissingSubKey lets unregistering succeed when the keys
                // are already gone.
                Registry.LocalMachine.DeleteSubKeyTree(clsIdRegistryPath, false);
                Log.Information("CLSID: HKLM\\" + clsIdRegistryPath);
            }

            Guid appId = getClsId(typeof(Program));
            string appIdRegistryPath = string.Format(@"SOFTWARE\Classes\AppID\{0:B}", appId);
            Registry.LocalMachine.DeleteSubKeyTree(appIdRegistryPath, false);
            Log.Information("AppID: HKLM\\" + appIdRegistryPath);
        }

        /// <summary>
        /// Registers one BasicClassFactory for T for out-of-process activation. A failing HRESULT
        /// is thrown as the mapped exception and nothing is recorded.
        /// </summary>
        public void RegisterClass<T>() where T : new()
        {
            Guid clsId = getClsId(typeof(T));
            Log.Information("Registering class object:");
            Log.Information(string.Format("CLSID: {0:B}", clsId));
            Log.Information(string.Format("Type: {0}", typeof(T)));

            int registrationCookie;
            // MULTIPLEUSE lets one factory serve every client; SUSPENDED holds activation requests
            // back until CoResumeClassObjects runs.
            int hr = Ole32.CoRegisterClassObject(
                guid: ref clsId,
                obj: new BasicClassFactory<T>(),
                context: Ole32.CLSCTX_LOCAL_SERVER,
                flags: Ole32.REGCLS_MULTIPLEUSE | Ole32.REGCLS_SUSPENDED,
                register: out registrationCookie);

            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            // Stored only after success, so Dispose never revokes an invalid cookie.
            registrationCookies.Add(registrationCookie);

            Log.Information(string.Format("Cookie: {0}", registrationCookie));

            // Resumes every class object registered as suspended so far, so each class becomes
            // activatable as soon as its own registration finishes.
            hr = Ole32.CoResumeClassObjects();
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Sets process-wide COM security with connect-level authentication and identify-level
        /// impersonation. It also disables Activate-As-Activator and custom marshalling and turns
        /// on secure reference counting.
        /// </summary>
        public void InitializeSecurity()
        {
            // A null security descriptor and a cAuth of -1 let COM choose the default access
            // permissions and authentication services.
            uint hr = Ole32.CoInitializeSecurity(
                securityDescriptor: IntPtr.Zero, 
                cAuth: -1, 
                asAuthSvc: IntPtr.Zero, 
                reserved: IntPtr.Zero, 
                AuthLevel: 2, // RPC_C_AUTHN_LEVEL_CONNECT
                ImpLevel: Ole32.RPC_C_IMP_LEVEL_IDENTIFY,
                pAuthList: IntPtr.Zero, 
                Capabilities: Ole32.EOAC_DISABLE_AAA | Ole32.EOAC_NO_CUSTOM_MARSHAL | Ole32.EOAC_SECURE_REFS,
                reserved3: IntPtr.Zero);

            // Any non-zero result becomes an ApplicationException with the HRESULT in hex. This
            // includes a call made after COM has already set security for the process.
            if (hr != 0)
            {
                throw new ApplicationException("CoIntializeSecurity failed " + hr.ToString("X"));
            }
        }

        /// <summary>
        /// Revokes each stored registration; the results of CoRevokeClassObject are ignored.
        /// </summary>
        public void Dispose()
        {
            Log.Information("Revoking class object registrations:");
            foreach(var registrationCookie in registrationCookies)
            {
                Log.Information(string.Format("Cookie: {0}", registrationCookie));
                Ole32.CoRevokeClassObject(registrationCookie);
            }
        }

        private class Ole32
        {
            public const int CLSCTX_LOCAL_SERVER = 0X00000004;
            public const int REGCLS_MULTIPLEUSE = 1;
            public const int REGCLS_SUSPENDED = 4;
            public const int RPC_C_AUTHN_LEVEL_PKT_PRIVACY = 6;
            public const int RPC_C_IMP_LEVEL_IDENTIFY = 2;
            public const int EOAC_DISABLE_AAA = 0x1000;      // Disable Activate-As-Activator
            public const int EOAC_NO_CUSTOM_MARSHAL = 0x2000;
            public const int EOAC_SECURE_REFS = 0x2;

            [DllImport("OLE32.DLL")]
            public static extern int CoRegisterClassObject(
                ref Guid guid,
                [MarshalAs(UnmanagedType.IUnknown)]
                object obj,
                int context,
                int flags,
                out int register);

            [DllImport("Ole32.dll")]
            public static extern int CoResumeClassObjects();

            [DllImport("Ole32.dll")]
            public static extern int CoRevokeClassObject(int register);

            [DllImport("Ole32.dll")]
            public static extern uint CoInitializeSecurity(
                IntPtr securityDescriptor,
                int cAuth,
                IntPtr asAuthSvc,
                IntPtr reserved,
                uint AuthLevel,
                uint ImpLevel,
                IntPtr pAuthList,
                uint Capabilities,
                IntPtr reserved3);
        }
    }
}
