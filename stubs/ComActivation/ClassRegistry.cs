// Stand-in for Windows COM activation: the classes registered by CLSID, as the registry would hold
// them, and the activator that the native CoCreateInstance stand-in (ole32.c) calls back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace ComActivation
{
    public static class ClassRegistry
    {
        const int ClassNotRegistered = unchecked((int)0x80040154);

        delegate int ClassActivator(ref Guid clsid, ref Guid iid, out IntPtr instance);

        static readonly Dictionary<Guid, Type> classes = new Dictionary<Guid, Type>();
        static readonly ClassActivator activator = Activate;

        [DllImport("ole32.dll")]
        static extern void SetClassActivator(ClassActivator callback);

        /// <summary>
        /// Registers the classes of a registry file: &lt;class clsid assembly type&gt;, the assembly
        /// path relative to the file.
        /// </summary>
        public static void Load(string registryFile)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(registryFile));
            foreach (XElement entry in XElement.Load(registryFile).Elements("class"))
            {
                Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, (string)entry.Attribute("assembly")));
                Register(new Guid((string)entry.Attribute("clsid")), assembly.GetType((string)entry.Attribute("type"), true));
            }
        }

        public static void Register(Guid clsid, Type type)
        {
            lock (classes)
            {
                if (classes.Count == 0)
                    SetClassActivator(activator);
                classes[clsid] = type;
            }
        }

        static int Activate(ref Guid clsid, ref Guid iid, out IntPtr instance)
        {
            instance = IntPtr.Zero;
            Type type;
            lock (classes)
                if (!classes.TryGetValue(clsid, out type))
                    return ClassNotRegistered;
            try
            {
                instance = Marshal.GetIUnknownForObject(Activator.CreateInstance(type));
                return 0;
            }
            catch (Exception e)
            {
                return Marshal.GetHRForException(e);
            }
        }
    }
}
