/*
 * Reaches by name into assemblies and types already loaded in the current app domain, so that
 * members which are not public, or not referenced at build time, can be called, read, written or
 * subscribed to. The public overloads only choose the target object or type and then hand off to
 * the private Invoke, Get and Set. Those walk the type's base chain up to, but not including,
 * object, and rethrow the inner exception of any TargetInvocationException. Services come from the
 * DTE2 object through its OLE service provider. Types looked up by assembly and class name are
 * cached in one TypeActivatorCache built by the static constructor.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

using EnvDTE80;
using Microsoft.VisualStudio.OLE.Interop;
using System.Runtime.InteropServices;

namespace Devart.DbForge.SqlComplete.AddIn {
   #region ReflectionUtils

   public static class ReflectionUtils {
      /// <summary>
      /// Prefixes used by GetAssembly; the express prefix is checked whether or not addCommonPrefix
      /// is set.
      /// </summary>
      const string CommonPrefix = "Microsoft.SqlServer.";
      const string ExpressPrefix = "Microsoft.SqlServer.Express.";
      const string Database = "DATABASE";
      enum AuthenticationTypes {
         IntegratedSecurity,
         NotIntegratedSecurity,
      }

      static readonly TypeActivatorCache typeActivator;

      static ReflectionUtils() {
         typeActivator = new TypeActivatorCache();
      }

      /// <summary>
      /// Looks only at assemblies already loaded and returns null when none matches. With
      /// assemblyName "Foo" and addCommonPrefix true, a loaded "Microsoft.SqlServer.Foo" or
      /// "Microsoft.SqlServer.Express.Foo" matches. With false, "Foo" itself or the express name
      /// matches. The first match in load order wins.
      /// </summary>
      public static Assembly GetAssembly(string assemblyName, bool addCommonPrefix) {
         string fullName = null;
         string shortName = addCommonPrefix ? CommonPrefix + assemblyName : assemblyName;

         foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
            string asmName = assembly.GetName().Name;
            if (asmName == shortName || asmName == ExpressPrefix + assemblyName) {
               fullName = assembly.FullName;
               break;
            }
         }

         if (fullName == null)
            return null;

         return Assembly.Load(fullName);
      }

      /// <summary>
      /// Searches the runtime type first and then each base type, because private events declared
      /// on a base are not returned when asking the derived type. Throws MissingMemberException if
      /// no type below object declares the event.
      /// </summary>
      public static void AddEventHandler(this object instance, string eventName, Delegate handler) {
         EventInfo eventInfo = null;

         Type type = instance.GetType();
         while (type != typeof(object)) {
            eventInfo = type.GetEvent(
                eventName,
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

            if (eventInfo != null)
               break;

            type = type.BaseType;
         }

         if (eventInfo == null)
            throw new MissingMemberException(string.Format("The event '{0}' could not be found.", eventName));

         // EventInfo.AddEventHandler takes public add accessors only.
         eventInfo.GetAddMethod(true).Invoke(instance, new object[] { handler });
      }

      /// <summary>
      /// Uses T as both the service type and the requested interface type.
      /// </summary>
      public static T GetService<T>(DTE2 application) {
         return GetService<T>(application, typeof(T));
      }

      public static T GetService<T>(DTE2 application, Type serviceType) {
         return (T)GetService(application, serviceType, typeof(T));
      }

      /// <summary>
      /// Asks the DTE2 object, through its OLE IServiceProvider, for the service named by
      /// serviceType's GUID and the interface named by interfaceType's GUID. A zero pointer gives
      /// null. Otherwise the pointer is wrapped in a runtime callable wrapper, and the raw
      /// reference from QueryService is released because the wrapper holds its own.
      /// </summary>
      public static object GetService(DTE2 application, Type serviceType, Type interfaceType) {
         IntPtr serviceIUnknown;
         Microsoft.VisualStudio.OLE.Interop.IServiceProvider olesp = (Microsoft.VisualStudio.OLE.Interop.IServiceProvider)application;
         Guid serviceGuid = serviceType.GUID;
         Guid interfaceGuid = interfaceType.GUID;
         olesp.QueryService(ref serviceGuid, ref interfaceGuid, out serviceIUnknown);

         object obj;
         if (serviceIUnknown != IntPtr.Zero) {
            try {
               obj = Marshal.GetObjectForIUnknown(serviceIUnknown);
            }
            finally {
               Marshal.Release(serviceIUnknown);
            }
         }
         else
            return null;
         return obj;
      }

      /// <summary>
      /// Instance overloads search the runtime type of instance. The Type and Assembly overloads
      /// pass a null instance, so only static methods can be invoked through them.
      /// </summary>
      public static T Invoke<T>(object instance, string methodName, params object[] parameters) {
         return Invoke<T>(instance, null, methodName, null, parameters);
      }

      public static T Invoke<T>(Type type, string methodName, params object[] parameters) {
         return Invoke<T>(null, type, methodName, null, parameters);
      }

      /// <summary>
      /// Resolves typeName with throwOnError set, so a missing type throws instead of returning
      /// null.
      /// </summary>
      public static T Invoke<T>(Assembly assembly, string typeName, string methodName, params object[] parameters) {
         Type type = assembly.GetType(typeName, true);
         return Invoke<T>(null, type, methodName, null, parameters);
      }

      /// <summary>
      /// Invokes with T as object, which accepts any return value, including the null that void
      /// methods give.
      /// </summary>
      public static void InvokeVoid(object instance, string methodName, object[] parameters) {
         Invoke<object>(instance, null, methodName, null, parameters);
      }

      public static void InvokeVoid(Type type, string methodName, params object[] parameters) {
         Invoke<object>(null, type, methodName, null, parameters);
      }

      /// <summary>
      /// Extension on any object that reads a field or property, found by FindFieldOrProperty.
      /// </summary>
      public static T Get<T>(this object instance, string memberName) {
         return Get<T>(instance, null, memberName);
      }

      public static T Get<T>(Type type, string memberName) {
         return Get<T>(null, type, memberName);
      }

      public static T Get<T>(Assembly assembly, string typeName, string memberName) {
         Type type = assembly.GetType(typeName, true);
         return Get<T>(null, type, memberName);
      }

      public static void Set(object instance, string memberName, object value) {
         Set(instance, null, memberName, value);
      }

      public static void Set(Type type, string memberName, object value) {
         Set(null, type, memberName, value);
      }

      public static void Set(Assembly assembly, string typeName, string memberName, object value) {
         Type type = assembly.GetType(typeName, true);
         Set(null, type, memberName, value);
      }

      /// <summary>
      /// Returns a cached Type; the assembly is matched by simple name and must already be loaded.
      /// </summary>
      public static Type CreateType(string assembly, string className) {
         return typeActivator.Get(assembly, className);
      }

      /// <summary>
      /// Finds a constructor of any visibility whose single parameter fits arg's runtime type and
      /// invokes it with arg. GetConstructoInfo throws MissingMemberException when no such
      /// constructor exists.
      /// </summary>
      public static object CreateInstance(Type type, object arg) {
         try {
            ConstructorInfo ctor = GetConstructoInfo(type, arg.GetType());
            return ctor.Invoke(new object[]{arg});
         }
         catch {
            throw;
         }
      }

      private static ConstructorInfo GetConstructoInfo(Type type, params Type[] param) {
         try {
            ConstructorInfo ci = type.GetConstructor(
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, null, param, null);
            if (ci != null) return ci;
            throw new MissingMemberException(type.FullName, ".ctor()");
         }
         catch {
            throw;
         }
      }

      /// <summary>
      /// Tries every method named methodName, starting at type and moving up through its base
      /// types. It invokes the first method whose parameter count equals the argument count and
      /// whose parameters accept every non-null argument; a null argument matches any parameter.
      /// For example, arguments ("a", null) fit a method (string, object): "a" is assignable to
      /// string and the null is skipped. If nothing fits on any level, MissingMethodException is
      /// thrown.
      /// </summary>
      private static T Invoke<T>(object instance, Type type, string methodName, Type[] types, object[] parameters) {
         if (type == null) type = instance.GetType();
         while (type != typeof(object)) {
            try {
               foreach (MethodInfo method in type.GetMethods(
                   BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static)) {
                  if (method.Name != methodName) continue;
                  MethodInfo methodInfo = method;

                  // Generic definitions are closed only when type arguments are supplied;
                  // otherwise the method is compared as it is.
                  if (method.IsGenericMethod && types != null) {
                     methodInfo = method.MakeGenericMethod(types);
                  }

                  ParameterInfo[] methodParameters = methodInfo.GetParameters();
                  int methodParametersLength = methodParameters == null ? 0 : methodParameters.Length;
                  int parametersLength = parameters == null ? 0 : parameters.Length;
                  if (methodParametersLength != parametersLength) continue;
                  bool compatible = true;
                  for (int i = 0; i < methodParametersLength; i++) {
                     if (parameters[i] == null) continue;
                     Type methodParamType = methodParameters[i].ParameterType;
                     Type paramType = parameters[i].GetType();
                     if (methodParamType != paramType && !methodParamType.IsAssignableFrom(paramType)) {
                        // By-ref parameters report types such as System.Int32&. Trimming the
                        // ampersand lets a boxed int argument match a ref or out int parameter,
                        // and Invoke writes the result back into the parameters array.
                        if (methodParamType.IsByRef
                            && methodParamType.FullName.TrimEnd('&') == paramType.FullName) continue;
                        compatible = false;
                        break;
                     }
                  }

                  // The first compatible method in GetMethods order wins, so same-arity overloads
                  // with compatible types are chosen by that order.
                  if (compatible)
                     return (T)methodInfo.Invoke(instance, parameters);
               }
            }
            catch (TargetInvocationException exc) {
               // Rethrows the exception raised by the target method instead of the reflection
               // wrapper.
               throw exc.InnerException;
            }
            type = type.BaseType;
         }

         throw new MissingMethodException(string.Format("The method '{0}' could not be found.", methodName));
      }

      /// <summary>
      /// A null instance means a static member. The value of the field or property is cast to T;
      /// FindFieldOrProperty has already thrown MissingMemberException if no member matched.
      /// </summary>
      private static T Get<T>(object instance, Type type, string memberName) {
         if (type == null) type = instance.GetType();
         MemberInfo member = FindFieldOrProperty(type, memberName);

         FieldInfo field = member as FieldInfo;

         try {
            if (field != null)
               return (T)field.GetValue(instance);

            PropertyInfo prop = member as PropertyInfo;
            if (prop != null)
               return (T)prop.GetValue(instance, null);
         }
         catch (TargetInvocationException exc) {
            throw exc.InnerException;
         }

         throw new InvalidOperationException();
      }

      /// <summary>
      /// Writes through a field or a property setter; exceptions thrown by a setter are unwrapped
      /// the same way as in Get.
      /// </summary>
      private static void Set(object instance, Type type, string memberName, object value) {
         if (type == null) type = instance.GetType();
         MemberInfo member = FindFieldOrProperty(type, memberName);

         try {
            FieldInfo field = member as FieldInfo;
            if (field != null) {
               field.SetValue(instance, value);
               return;
            }

            PropertyInfo prop = member as PropertyInfo;
            if (prop != null) {
               prop.SetValue(instance, value, null);
               return;
            }
         }
         catch (TargetInvocationException exc) {
            throw exc.InnerException;
         }

         throw new InvalidOperationException();
      }

      /// <summary>
      /// Checks fields before properties at each level, so a field and a property that share
      /// memberName resolve to the field. The search stops before object.
      /// </summary>
      private static MemberInfo FindFieldOrProperty(Type type, string memberName) {
         while (type != typeof(object)) {
            FieldInfo field = type.GetField(memberName,
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            if (field != null) return field;

            PropertyInfo prop = type.GetProperty(memberName,
                BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            if (prop != null) return prop;

            type = type.BaseType;
         }

         throw new MissingMemberException(string.Format("The member '{0}' could not be found.", memberName));
      }
   }

   /// <summary>
   /// Cache from assembly and class name to Type, guarded by lockObject for use from several
   /// threads.
   /// </summary>
   internal class TypeActivatorCache {
      readonly object lockObject;
      readonly IDictionary<string, Type> cache;

      internal TypeActivatorCache() {
         cache = new Dictionary<string, Type>();
         lockObject = new object();
      }

      /// <summary>
      /// Takes the type from the first loaded assembly whose simple name equals assemblyName.
      /// GetType with throwOnError set throws if the class is absent; an assembly that is not
      /// loaded gives InvalidOperationException.
      /// </summary>
      private static Type CreateType(string assemblyName, string className) {
         foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies()) {
            if (assembly.GetName().Name == assemblyName)
               return assembly.GetType(className, true);
         }

         throw new InvalidOperationException(string.Format("Assembly {0} not loaded in this app domain", assemblyName));
      }

      /// <summary>
      /// The lock covers both the lookup and the insert, so two threads cannot add the same key.
      /// For assembly "A" and class "B.C" the key is "A - B.C". A failed lookup throws before
      /// cache.Add, so nothing is stored and a later call tries again.
      /// </summary>
      internal Type Get(string assembly, string className) {
         lock (lockObject) {
            Type type;
            string key = assembly + " - " + className;
            if (!cache.TryGetValue(key, out type)) {
               type = CreateType(assembly, className);
               cache.Add(key, type);
            }
            return type;
         }
      }
   }

   #endregion

}
