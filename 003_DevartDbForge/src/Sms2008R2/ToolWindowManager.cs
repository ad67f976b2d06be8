/*
 * Creates host tool windows that host a given control type through the DTE automation model. One
 * wrapper is cached per control type, so repeated requests return the same window. Initialize must
 * supply the add-in and DTE before Create is called.
 */
using System;
using System.Collections.Generic;
using Devart.DbForge.SqlServer.AddIn;
using EnvDTE80;
using EnvDTE;

namespace Devart.DbForge.Sms2008R2 
{
    public class ToolWindowManager : IToolWindowManager
    {
        public ToolWindowManager()
        {

        }
        DTE2 dte;
        AddIn addin;
        Dictionary<Type, ISsmsToolWindow> toolWindows = new Dictionary<Type, ISsmsToolWindow>();

        public void Initialize(AddIn addin, DTE2 dte)
        {
            this.dte = dte;
            this.addin = addin;
        }

        public ISsmsToolWindow Create(Type type, string guid , string title, System.Drawing.Bitmap image)
        {
            ISsmsToolWindow window;

            // A cached window is returned even if a later call passes a different title, guid or
            // image.
            if (toolWindows.TryGetValue(type, out window))
                return window;

            object control = null;
            // The host creates the control from the type's assembly file and full name and returns
            // it through control.
            Window2 toolWindow = (Window2)((Windows2)dte.Windows).CreateToolWindow2(addin, type.Assembly.Location,
                type.FullName, title, guid, ref control);
            if (image != null)
                toolWindow.SetTabPicture(image.GetHbitmap());
            // If floating and maximizing throw, the failure is ignored; the window is then set
            // back to non-floating and unlinkable either way.
            try
            {
                toolWindow.IsFloating = true;
                toolWindow.WindowState = vsWindowState.vsWindowStateMaximize;
            }
            catch (Exception)
            {}
            toolWindow.IsFloating = false;
            toolWindow.Linkable = false;
            SsmsWindow ret = new SsmsWindow(toolWindow, control);
            toolWindows[type] = ret;
            return ret;
            
        }

       
    }

    class SsmsWindow : ISsmsToolWindow
    {
        public SsmsWindow(Window2 window, object obj)
        {
            this.window = window;
            this.obj = obj;
        }

        Window2 window;
        object obj;

        public void Activate()
        {
            window.Activate();
        }

        public IAddinView GetView()
        {
            // The cast throws InvalidCastException if the hosted control does not implement
            // IAddinView.
            return (IAddinView)obj;
        }
    }
}
