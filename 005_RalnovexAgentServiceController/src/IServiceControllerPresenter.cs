/*
 * Ties a model to a view. It activates the view and refreshes status. It runs start, stop, restart
 * and activation code reset as tasks, and Wait blocks until background status polling ends.
 */
using System;
using System.Threading.Tasks;

namespace Ralnovex.Agent.Service.Controller
{
    public interface IServiceControllerPresenter : IDisposable
    {
        IServiceControllerModel Model { get; }

        IServiceControllerView View { get; }

        void ActivateView();

        void RefreshStatus();

        Task StartServiceAsync();

        Task StopServiceAsync();

        Task RestartServiceAsync();

        Task ResetActivationCodeAsync();

        /// <summary>
        /// Waits for the background status polling to end.
        /// </summary>
        void Wait();
    }
}
