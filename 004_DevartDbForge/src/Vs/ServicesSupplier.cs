/*
 * Gives access to shell services through the DTE2 automation object. Assigning
 * ServicesSupplier.Dte wraps that object's OLE IServiceProvider in an OleServiceProvider, which
 * the static GetService methods and service properties then query; until Dte is set, they return
 * null. OleServiceProvider turns the raw COM pointer from QueryService into a managed object and
 * releases the raw reference.
 */
using System;
using System.Runtime.InteropServices;

using EnvDTE80;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.VisualStudio.TextManager.Interop;

namespace Devart.DbForge.Vs
{
    /// <summary>
    /// Adapts an OLE service provider to System.IServiceProvider, so managed code can request
    /// services by Type or by Guid.
    /// </summary>
    public class OleServiceProvider : Microsoft.VisualStudio.OLE.Interop.IServiceProvider, System.IServiceProvider
    {
        Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider;
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");

        public OleServiceProvider(Microsoft.VisualStudio.OLE.Interop.IServiceProvider provider)
        {
            if (provider == null)
            {
                throw new ArgumentNullException("provider");
            }
            this.provider = provider;
        }
        public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
        {
            return provider.QueryService(ref guidService, ref riid, out ppvObject);
        }
        /// <summary>
        /// Uses the GUID attached to serviceType, so the type must carry the service's GUID.
        /// </summary>
        public object GetService(Type serviceType)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("type");
            }
            return GetService(serviceType.GUID);
        }
        /// <summary>
        /// Always asks for IUnknown and leaves the caller to cast the result. A negative HRESULT or
        /// a zero pointer gives null; on success, the raw reference is released once the runtime
        /// callable wrapper exists.
        /// </summary>
        public object GetService(Guid guid)
        {
            object result = null;

            if (provider != null)
            {
                IntPtr ptr = IntPtr.Zero;

                Guid iidUnknown = OleServiceProvider.IID_IUnknown;
                int hr = provider.QueryService(ref guid, ref iidUnknown, out ptr);

                if (hr >= 0 && ptr != IntPtr.Zero)
                {
                    try
                    {
                        result = Marshal.GetObjectForIUnknown(ptr);
                    }
                    finally
                    {
                        Marshal.Release(ptr);
                    }
                }
            }

            return result;
        }
    }

    public static class ServicesSupplier
    {
        static DTE2 dte;
        static OleServiceProvider provider;

        public static DTE2 Dte
        {
            get { return dte; }
            // A non-null value replaces the provider with one wrapping the new object's OLE
            // IServiceProvider.
            set
            {
                dte = value;
                if (dte != null)
                {
                    provider = new OleServiceProvider((Microsoft.VisualStudio.OLE.Interop.IServiceProvider)dte);
                }
            }
        }
        public static OleServiceProvider Provider
        {
            get { return provider; }
        }
        /// <summary>
        /// Each access queries the service again with nothing cached; the as-cast gives null if the
        /// service is missing or lacks the interface.
        /// </summary>
        public static IVsTextManager TextManager
        {
            get { return GetService(typeof(SVsTextManager)) as IVsTextManager; }
        }
        public static IVsMonitorSelection MonitorSelection
        {
            get { return GetService(typeof(SVsShellMonitorSelection)) as IVsMonitorSelection; }
        }
        public static IVsRunningDocumentTable DocumentTable
        {
            get { return GetService(typeof(SVsRunningDocumentTable)) as IVsRunningDocumentTable; }
        }

        /// <summary>
        /// Returns null until Dte has been set to a non-null value.
        /// </summary>
        public static object GetService(Guid guid)
        {
            if (provider == null)
            {
                return null;
            }

            return provider.GetService(guid);
        }
        public static object GetService(Type type)
        {
            if (provider == null)
            {
                return null;
            }

            return provider.GetService(type);
        }
    }
}
