using System;
using System.Runtime.InteropServices;
using Devart.DbForge.Wcf;

namespace Devart.DbForge.MSSMS.AddIn
{
    /// <summary>
    /// dbForge WCF service wrapper.
    /// </summary>
    /// <remarks>Class is used to instantiate COM-object associated with WCF service. Destructor of the class releases COM-object if it is instantiated.</remarks>
    class DbForgeServiceWrapper : IDisposable
    {
        /// <summary>
        /// Instantiate a new <see cref="DbForgeServiceWrapper"/> instance.
        /// </summary>
        /// <param name="serviceGuid">The GUID of CoClass associated with dbForge WCF service (must be registered on host machine).</param>
        public DbForgeServiceWrapper(Guid serviceGuid)
        {
            // With throwOnError true, an unregistered CLSID throws here rather than returning
            // null.
            var type = Type.GetTypeFromCLSID(serviceGuid, true);
            if (type == null)
                throw new InvalidComObjectException("dbForge WCF service is not registered.");

            object instance = Activator.CreateInstance(type);

            // The raw reference is kept separately so Dispose can release it after Service is no
            // longer needed.
            comObject = instance;
            Service = (IDbForgeService)instance;
        }

        /// <summary>
        /// Gets the dbForge WCF service object.
        /// </summary>
        public IDbForgeService Service { get; private set; }

        #region IDisposable Members

        /// <summary>
        /// Release this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Release the COM-instance.
        /// </summary>
        /// <param name="disposing"></param>
        void Dispose(bool disposing)
        {
            // Finalization is suppressed only on explicit disposal, as the object was already
            // released here.
            if (disposing)
                GC.SuppressFinalize(this);

            // Clearing the field makes repeated Dispose calls release the COM object only once.
            if (comObject != null)
            {
                Marshal.ReleaseComObject(comObject);
                comObject = null;
            }
        }

        ~DbForgeServiceWrapper()
        {
            Dispose(false);
        }

        private object comObject;

        #endregion
    }
}
