using System;
using EnvDTE;
using EnvDTE80;
using Extensibility;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Reflection;
using Devart.Shell;
using Devart.IoC;
using dbForgeSsmsAddIn = Devart.DbForge.SqlServer.AddIn;
using Devart.DbForge.SqlComplete.AddIn;

namespace Devart.DbForge.MSSMS.AddIn
{
    /// <summary>
    /// Base class for SSMS2005,SSMS2008, SSMS2012 and above add-ins.
    /// </summary>
    /// <remarks>
    /// Contains common code that can be used from addin source code depending on which add-in is loaded.
    /// </remarks>
    [ComVisible(true)]
    public abstract partial class ConnectBase : IDTExtensibility2, IDTCommandTarget, EnvDTE.AddIn
    {
        protected abstract string ProductAssemblyName { get; }

        private const string SetupSqlServerRegistryKeyPath = @"SOFTWARE\Microsoft\Microsoft SQL Server\90\Tools\Setup";

        public ConnectBase() { }

        protected EnvDTE.AddIn AddInInstance { get; private set; }

        protected DTE2 DTE { get; private set; }

        #region Ioc wrapper

        protected IIocContainer Container { get; private set; }

        #endregion

        /// <summary>
        /// Derives the console version from DTE.Version, whose first four characters are read as a
        /// year, e.g. "2011..." gives SSMS2012.
        /// </summary>
        protected dbForgeSsmsAddIn.MSSMSVersion MSSMSVersion
        {
            get
            {
                var version = DTE.Version;
                // Shorter or non-numeric version strings fall through to plain SSMS2005.
                if (version.Length >= 4)
                {
                    var majorVersion = version.Substring(0, 4);
                    int major;
                    if (int.TryParse(majorVersion, out major))
                    {
                        // Checks run from newest to oldest, so each threshold only needs a lower
                        // bound.
                        if (major >= 2014)
                            return dbForgeSsmsAddIn.MSSMSVersion.SSMS2014;
                        if (major >= 2011)
                            return dbForgeSsmsAddIn.MSSMSVersion.SSMS2012;
                        if (major >= 2009)
                            return dbForgeSsmsAddIn.MSSMSVersion.SSMS2008R2;
                        if (major >= 2007)
                            return dbForgeSsmsAddIn.MSSMSVersion.SSMS2008;

                        // Below 2007 the registry decides between the SSMS2005 service-pack
                        // levels.
                        var setupKey = Registry.LocalMachine.OpenSubKey(SetupSqlServerRegistryKeyPath);
                        try
                        {
                            if (setupKey == null)
                                return dbForgeSsmsAddIn.MSSMSVersion.SSMS2005;
                            var servicePack = setupKey.GetValue("SP");
                            int servicePackV;
                            // A missing, non-numeric or below-2 "SP" value counts as SP1; only 2
                            // and above counts as SP2.
                            if (servicePack == null || !int.TryParse(servicePack.ToString(), out servicePackV) || servicePackV < 2)
                                return dbForgeSsmsAddIn.MSSMSVersion.SSMS2005SP1;

                            return dbForgeSsmsAddIn.MSSMSVersion.SSMS2005SP2;
                        }
                        finally
                        {
                            // The key is closed on every return path, including the early ones.
                            if (setupKey != null)
                                setupKey.Close();
                        }
                    }
                }
                return dbForgeSsmsAddIn.MSSMSVersion.SSMS2005;
            }
        }

        #region IDTExtensibility2 Members

        /// <summary>
        /// Implements the <see cref="IDTExtensibility2.OnDisconnection"/> method of the IDTExtensibility2 interface.
        /// Receives notification that the Add-in is being unloaded.
        /// </summary>
        /// <param name="disconnectMode"><see cref="Extensibility.ext_DisconnectMode"/> value describing why the Add-in is being unloaded.</param>
        /// <param name="custom">Array of parameters that are host application specific.</param>
        public virtual void OnDisconnection(ext_DisconnectMode disconnectMode, ref Array custom)
        {
            Connected = false;
        }

        /// <summary>
        /// Implements the <see cref="IDTExtensibility2.OnAddInsUpdate"/> method of the IDTExtensibility2 interface.
        /// Receives notification that the collection of Add-ins has changed.
        /// </summary>
        /// <param name="custom">Array of parameters that are host application specific.</param>
        public virtual void OnAddInsUpdate(ref Array custom)
        {
        }

        /// <summary>
        /// Implements the <see cref="IDTExtensibility2.OnStartupComplete"/> method of the IDTExtensibility2 interface.
        /// Receives notification that the host application has completed loading.
        /// </summary>
        /// <param name="custom">Array of parameters that are host application specific.</param>
        public virtual void OnStartupComplete(ref Array custom)
        {
        }

        /// <summary>
        /// Implements the <see cref="IDTExtensibility2.OnBeginShutdown"/> method of the IDTExtensibility2 interface.
        /// Receives notification that the host application is being unloaded.
        /// </summary>
        /// <param name="custom">Array of parameters that are host application specific.</param>
        public virtual void OnBeginShutdown(ref Array custom)
        {
        }

        #endregion

        #region IDTCommandTarget Members

        /// <summary>
        /// Implements <see cref="IDTCommandTarget.Exec"/> method of <see cref="IDTCommandTarget"/> interface.
        /// </summary>
        public void Exec(string cmdName, vsCommandExecOption executeOption, ref object varIn, ref object varOut, ref bool handled)
        {
            // A cancelled command is swallowed and handled keeps its incoming value.
            try
            {
                handled = CommandExecute(cmdName, executeOption);
            }
            catch (OperationCanceledException)
            {
                // nada
            }
        }

        /// <summary>
        /// Implements <see cref="IDTCommandTarget.QueryStatus"/> method of <see cref="IDTCommandTarget"/> interface.
        /// </summary>
        public void QueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText)
        {
            CommandQueryStatus(cmdName, neededText, ref statusOption, ref commandText);
        }

        /// <summary>
        /// Adds a new setting commands to the add-in. 
        /// </summary>
        /// <param name="commandName">Name of command to add.</param>
        /// <param name="commandText">Text of command to add.</param>
        /// <param name="commandTooltip">Tool tip of command to add.</param>
        /// <param name="status">Default UI status of command.</param>
        /// <returns>Added command</returns>
        protected Command AddNativeCommand(string commandName, string commandText, string commandTooltip, int status)
        {
            // Empty context GUIDs are required by AddNamedCommand's ref parameter.
            object[] contextGuids = new object[0];
            Command cmd = null;
            try
            {
                // Commands.Item throws when the command is absent; the catch then creates it, so
                // repeated loads reuse an existing command instead of adding a duplicate.
                cmd = DTE.Commands.Item(GetFullCommandName(commandName), -1);
            }
            catch
            {
                cmd = DTE.Commands.AddNamedCommand(AddInInstance, commandName, commandText, commandTooltip, true, -1, ref contextGuids, status);
            }
            return cmd;
        }

        #endregion

        protected virtual void CommandQueryStatus(string cmdName, vsCommandStatusTextWanted neededText, ref vsCommandStatus statusOption, ref object commandText)
        {
        }

        protected virtual bool CommandExecute(string cmdName, vsCommandExecOption executeOption)
        {
            return false;
        }

        protected virtual void OnConnectionRoutine()
        {
            RegisterSpecificServices();
        }

        /// <summary>
        /// Container is replaced on each call, so this must run before anything resolves services.
        /// </summary>
        private void RegisterSpecificServices()
        {
            Container = new IocContainerWrapper();
            var version = MSSMSVersion;
            var location = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            var file = string.Empty;
            switch (version)
            {
                case dbForgeSsmsAddIn.MSSMSVersion.SSMS2014: file = "Devart.DbForge.Sms2014*.dll"; break;
                case dbForgeSsmsAddIn.MSSMSVersion.SSMS2012: file = "Devart.DbForge.Sms2012*.dll"; break;
                case dbForgeSsmsAddIn.MSSMSVersion.SSMS2008R2: file = "Devart.DbForge.Sms2008R2*.dll"; break;
                case dbForgeSsmsAddIn.MSSMSVersion.SSMS2008: file = "Devart.DbForge.Sms2008*.dll"; break;
                case dbForgeSsmsAddIn.MSSMSVersion.SSMS2005SP1: file = "Devart.DbForge.Sms2005*.dll"; break;
                case dbForgeSsmsAddIn.MSSMSVersion.SSMS2005SP2: file = "Devart.DbForge.Sms2005SP2*.dll"; break;
                // Plain SSMS2005, meaning no version could be read or no SQL Server setup key
                // exists, falls back to the 2008 library.
                default: file = "Devart.DbForge.Sms2008*.dll"; break;
            }
            // The pattern ends in a wildcard, so "Sms2008*" also matches Sms2008R2 files; sorted
            // ordinally, the exact version's file ("Sms2008.dll") comes first, and only the first
            // match is loaded.
            var files = Directory.GetFiles(location, file);
            Array.Sort(files, StringComparer.Ordinal);
            if (files.Length == 0)
                throw new ArgumentException(string.Format("Assembly: {0} could not be found", location));
            var asm = Assembly.LoadFrom(files[0]);
            var registration = GetRegistrationInstance(asm);
            if (registration == null)
                throw new ArgumentException("Could not find IIocModuleRegistration class");
            // Register is invoked by reflection, so the loaded assembly needs no compile-time
            // reference to this container type.
            ReflectionUtils.InvokeVoid(registration, "Register", new object[] { Container });
        }

        private static object GetRegistrationInstance(Assembly asm)
        {
            // The same type name is looked up whatever version-specific assembly was loaded.
            var type = asm.GetType("Devart.DbForge.Sms2008R2.IocModuleRegistration");
            if (type == null)
                return null;
            var instance = Activator.CreateInstance(type);
            return instance;
        }

        private string GetFullCommandName(string commandName)
        {
            // Matches the full name under which the host stores named commands for this add-in.
            return AddInInstance.ProgID + "." + commandName;
        }

        #region AddIn Members

        public AddIns Collection
        {
            get { return null; }
        }

        public bool Connected { get; set; }

        EnvDTE.DTE EnvDTE.AddIn.DTE
        {
            get { return DTE.DTE; }
        }

        public string Description
        {
            get
            {
                // Falls back to "N/A" when the assembly has no description attribute.
                object[] myAttributes = GetType().Assembly.GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (myAttributes.Length > 0)
                {
                    return ((AssemblyDescriptionAttribute)myAttributes[0]).Description;
                }

                return "N/A";
            }
            set { throw new NotSupportedException(); }
        }

        public string Guid
        {
            get
            {
                return GetType().GUID.ToString();
            }
        }

        public string Name
        {
            get
            {
                Assembly asm = GetType().Assembly;

                string assemblyTitle;
                object[] myAttributes = asm.GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (myAttributes.Length > 0)
                {
                    assemblyTitle = ((AssemblyTitleAttribute)myAttributes[0]).Title;
                }
                else
                {
                    assemblyTitle = "N/A";
                }

                return string.Format("{0} {1}", assemblyTitle, asm.GetName().Version.ToString(3));
            }
        }

        public object Object
        {
            get { return this; }
            set { throw new NotSupportedException(); }
        }

        public string ProgID
        {
            get { return GetType().FullName; }
        }

        public void Remove()
        {
            throw new NotSupportedException();
        }

        public string SatelliteDllPath
        {
            get { return GetType().Assembly.Location; }
        }

        #endregion
    }
}
