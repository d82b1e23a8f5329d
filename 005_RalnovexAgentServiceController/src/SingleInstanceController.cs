/*
 * Runs the WinForms application as a single instance: a second launch raises StartupNextInstance
 * in the running process, which brings the existing view forward instead of opening another
 * window. The main form is the view of a presenter built by ApplicationFactory with a cancellation
 * token owned here. On shutdown that token is cancelled and the presenter is waited on, and
 * Dispose releases the model, the presenter and the token source.
 */
using System;
using System.ServiceModel;
using System.Threading;
using Microsoft.VisualBasic.ApplicationServices;
using System.Linq;


namespace Ralnovex.Agent.Service.Controller
{
    internal sealed class SingleInstanceController : WindowsFormsApplicationBase, IDisposable
    {
        private readonly CancellationTokenSource cancellationTokenSource;
        private bool disposed;
        private IServiceControllerPresenter presenter;

        public SingleInstanceController()
        {
            cancellationTokenSource = new CancellationTokenSource();
            IsSingleInstance = true;
            StartupNextInstance += OnStartupNextInstance;
        }

        private void OnStartupNextInstance(
            object sender,
            StartupNextInstanceEventArgs startupNextInstanceEventArgs)
        {
            // The presenter is null until OnCreateMainForm has run, so a second launch arriving
            // that early is ignored.
            if (presenter != null)
            {
                presenter.ActivateView();
            }
        }

        protected override void OnCreateMainForm()
        {
            var factory = new ApplicationFactory();
            presenter = factory.Create(cancellationTokenSource.Token);
            // The presenter's View must be a Form for this cast to succeed.
            MainForm = (System.Windows.Forms.Form)presenter.View;
        }

        protected override void OnShutdown()
        {
            if (presenter == null)
            {
                return;
            }

            try
            {
                // Cancel operations on background threads when the user is shutting down.
                cancellationTokenSource.Cancel();
                presenter.Wait();
            }
            catch (AggregateException aggregateException)
            {
                // Cancellation faults are expected after the Cancel above; only an aggregate
                // holding some other exception is rethrown.
                if (aggregateException.Flatten().InnerExceptions.Any(innerException => !(innerException is OperationCanceledException)))
                {
                    throw;
                }
            }
        }

        private void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    if (presenter != null)
                    {
                        // The model is reached through the presenter and disposed before the
                        // presenter itself.
                        presenter.Model.Dispose();
                        presenter.Dispose();
                    }

                    cancellationTokenSource.Dispose();
                }

                presenter = null;
                disposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
    }
}
