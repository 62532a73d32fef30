/*
 * Registers or unregisters a COM type library file through oleaut32's LoadTypeLibEx and
 * UnRegisterTypeLib. Both paths load the library first. Registration asks LoadTypeLibEx to
 * register the library as it loads it. Unregistration loads without registering, reads the
 * library's GUID, version, locale and platform from its attributes and passes them to
 * UnRegisterTypeLib.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using SYSKIND = System.Runtime.InteropServices.ComTypes.SYSKIND;
using TYPELIBATTR = System.Runtime.InteropServices.ComTypes.TYPELIBATTR;

namespace NorroFen.SudoVpnProviderExe
{
    /// <summary>
    /// Registers and unregisters the type library at a path through the Windows type library API
    /// in oleaut32. Failures are thrown as their HRESULTs.
    /// </summary>
    static class TypeLib
    {
        /// <summary>
        /// These are the regkind values for LoadTypeLibEx: register while loading, or only load.
        /// </summary>
        const int REGKIND_REGISTER = 1;
        const int REGKIND_NONE = 2;

        [DllImport("oleaut32.dll", CharSet = CharSet.Unicode)]
        static extern int LoadTypeLibEx(string szFile, int regkind, out ITypeLib typeLib);

        [DllImport("oleaut32.dll")]
        static extern int UnRegisterTypeLib(ref Guid libID, short wVerMajor, short wVerMinor, int lcid, SYSKIND syskind);

        static ITypeLib Load(string tlbPath, int regkind)
        {
            int hr = LoadTypeLibEx(tlbPath, regkind, out ITypeLib typeLib);
            // Only negative HRESULTs are failures, so success codes with warnings are let through.
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }
            return typeLib;
        }

        public static void Register(string tlbPath)
        {
            // Only the side effect of registration is needed, so the loaded library is released at
            // once.
            Marshal.ReleaseComObject(Load(tlbPath, REGKIND_REGISTER));
        }

        public static void Unregister(string tlbPath)
        {
            var typeLib = Load(tlbPath, REGKIND_NONE);
            typeLib.GetLibAttr(out IntPtr attrPtr);
            try
            {
                // Copies the attributes out of native memory before the pointer is freed in the
                // finally block.
                var attr = Marshal.PtrToStructure<TYPELIBATTR>(attrPtr);
                int hr = UnRegisterTypeLib(ref attr.guid, attr.wMajorVerNum, attr.wMinorVerNum, attr.lcid, attr.syskind);
                if (hr < 0)
                {
                    Marshal.ThrowExceptionForHR(hr);
                }
            }
            finally
            {
                // The attribute block goes back to the library that gave it out, before that
                // library itself is released.
                typeLib.ReleaseTLibAttr(attrPtr);
                Marshal.ReleaseComObject(typeLib);
            }
        }
    }
}
