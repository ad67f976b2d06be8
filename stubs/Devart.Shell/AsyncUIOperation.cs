// Stand-in for the maker's background UI operation (Devart.Shell.Utils): DoWork runs on a worker
// thread, Target marshals calls to the thread that created the operation, Done is raised there.
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;

namespace Devart.Shell.Utils
{
    public class AsyncOperationEventArgs : EventArgs
    {
    }

    public abstract class AsyncUIOperation
    {
        readonly Control target = new Control();
        volatile bool isDone = true;

        protected AsyncUIOperation()
        {
            // The handle ties Invoke to the creating (UI) thread.
            target.CreateControl();
            GC.KeepAlive(target.Handle);
        }

        public event EventHandler<AsyncOperationEventArgs> Done;

        public bool IsDone
        {
            get { return isDone; }
        }

        public bool CancelRequested { get; private set; }

        protected ISynchronizeInvoke Target
        {
            get { return target; }
        }

        protected abstract void DoWork();

        /// <summary>
        /// Starts DoWork on a worker thread; this stand-in does not use the flag.
        /// </summary>
        public void Start(bool modal)
        {
            isDone = false;
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    DoWork();
                }
                catch (Exception e)
                {
                    target.BeginInvoke(new Action(() => ServiceManager.HandleException(this, e)));
                }
                target.BeginInvoke(new Action(OnDone));
            });
        }

        void OnDone()
        {
            isDone = true;
            EventHandler<AsyncOperationEventArgs> done = Done;
            if (done != null)
                done(this, new AsyncOperationEventArgs());
        }
    }
}
