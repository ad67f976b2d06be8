/*
 * Tests OleServiceProvider, which wraps an OLE IServiceProvider and returns managed objects from
 * GetService. The fake provider answers only its Known GUID, returning the IUnknown pointer of
 * Service and E_NOINTERFACE for anything else.
 */
using System;
using System.Runtime.InteropServices;
using Devart.DbForge.Vs;
using Xunit;
using OleServiceProviderInterface = Microsoft.VisualStudio.OLE.Interop.IServiceProvider;

namespace Tests.SharedAddIn {
   public class ServicesSupplierTests {
      class Provider : OleServiceProviderInterface {
         public Guid Known;
         public object Service;
         public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject) {
            // A COM IUnknown pointer is handed out only for the known GUID; every other GUID gets
            // IntPtr.Zero.
            ppvObject = guidService == Known ? Marshal.GetIUnknownForObject(Service) : IntPtr.Zero;
            // 0x80004002 is E_NOINTERFACE, and 0 is S_OK.
            return ppvObject == IntPtr.Zero ? unchecked((int)0x80004002) : 0;
         }
      }

      [Fact]
      public void ServiceHandedBackThroughQueryServiceIsTheSameObject() {
         var service = new object();
         var provider = new OleServiceProvider(new Provider { Known = typeof(IDisposable).GUID, Service = service });
         // Getting back the very same instance shows the wrapper turns the pointer back into the
         // original object, while an unknown GUID yields null.
         Assert.Same(service, provider.GetService(typeof(IDisposable)));
         Assert.Null(provider.GetService(Guid.NewGuid()));
      }
   }
}
