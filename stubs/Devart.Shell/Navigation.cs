// Stand-in for the navigation contracts of the maker's shell (Devart.Shell): a path of typed steps
// that a navigable explorer follows, and the result it reports.
using System;
using System.Collections.Generic;

namespace Devart.Shell
{
    public interface INavigable
    {
        bool IsPathSupported(NavigationPath path);
        NavigationResult Navigate(NavigationPath path, EventHandler<NavigationResultEventArgs> navigationCompletedAsyncCallback);
    }

    /// <summary>
    /// One step of a navigation path; a step may branch into several next steps.
    /// </summary>
    public class NavigationPath
    {
        public NavigationPath(object pathValue, string pathType = null)
        {
            PathValue = pathValue;
            PathType = pathType;
            NextPathes = new List<NavigationPath>();
        }

        public object PathValue { get; private set; }
        public string PathType { get; private set; }
        public bool IsRegexp { get; set; }
        public List<NavigationPath> NextPathes { get; private set; }

        public NavigationPath NextPath
        {
            get { return NextPathes.Count > 0 ? NextPathes[0] : null; }
        }
    }

    public enum NavigationStatus
    {
        Success,
        Error,
        UnhandledException,
        OperationNotComplete
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationStatus status) : this(status, null)
        {
        }

        public NavigationResult(NavigationStatus status, string message)
        {
            Status = status;
            Message = message;
        }

        public NavigationStatus Status { get; private set; }
        public string Message { get; private set; }
    }

    public class NavigationResultEventArgs : EventArgs
    {
        public NavigationResultEventArgs(NavigationResult result)
        {
            Result = result;
        }

        public NavigationResult Result { get; private set; }
    }
}
