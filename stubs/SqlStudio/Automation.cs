// Stand-in for the automation model of SQL Server Management Studio (EnvDTE): a plain host object
// is presented as the automation interfaces it stands for. A call goes to the host object's public
// member of the same name and signature; a member the add-in never calls throws NotImplementedException.
using System;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace SqlStudio
{
    public class AutomationObject : RealProxy, IRemotingTypeInfo
    {
        readonly object host;
        readonly Type[] interfaces;

        AutomationObject(object host, Type[] interfaces) : base(interfaces[0])
        {
            this.host = host;
            this.interfaces = interfaces;
        }

        /// <summary>
        /// Wraps the host object as the given interfaces (the first is the main one).
        /// </summary>
        public static object Create(object host, params Type[] interfaces)
        {
            return new AutomationObject(host, interfaces).GetTransparentProxy();
        }

        public string TypeName { get; set; }

        public bool CanCastTo(Type fromType, object o)
        {
            return Array.Exists(interfaces, type => fromType.IsAssignableFrom(type));
        }

        public override IMessage Invoke(IMessage message)
        {
            IMethodCallMessage call = (IMethodCallMessage)message;
            MethodInfo method = host.GetType().GetMethod(call.MethodName, (Type[])call.MethodSignature);
            if (method == null)
                return new ReturnMessage(new NotImplementedException(call.MethodBase.DeclaringType.Name + "." + call.MethodName), call);
            object[] arguments = call.Args;
            try
            {
                object result = method.Invoke(host, arguments);
                return new ReturnMessage(result, arguments, arguments.Length, call.LogicalCallContext, call);
            }
            catch (TargetInvocationException e)
            {
                return new ReturnMessage(e.InnerException, call);
            }
        }
    }
}
