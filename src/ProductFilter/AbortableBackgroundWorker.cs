/*
 * A BackgroundWorker that turns a thread abort inside the work handler into a cancelled result,
 * and whose Abort call stops the completed event from being raised.
 */
using System.ComponentModel;
using System.Threading;

namespace TalveTor.ProductFilter
{
    internal class AbortableBackgroundWorker : BackgroundWorker
    {
        private Thread workerThread;
        private bool isAborted;

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            workerThread = Thread.CurrentThread;
            try
            {
                base.OnDoWork(e);
            }
            catch (ThreadAbortException)
            {
                e.Cancel = true;
                // Resetting the abort stops the runtime from rethrowing the exception when the
                // catch block ends.
                Thread.ResetAbort();
            }
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            if (isAborted)
            {
                return;
            }
            base.OnRunWorkerCompleted(e);
        }

        public void Abort()
        {
            isAborted = true;
        }
    }
}
