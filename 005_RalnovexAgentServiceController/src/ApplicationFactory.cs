/*
 * Builds a new view and model and wires them into a presenter with the caller's cancellation
 * token, returning it through the presenter interface.
 */
using System.Threading;

namespace Ralnovex.Agent.Service.Controller
{
    internal sealed class ApplicationFactory
    {
        public IServiceControllerPresenter Create(CancellationToken cancellationToken)
        {
            var view = new ServiceControllerView();
            var model = new ServiceControllerModel();
            var presenter = new ServiceControllerPresenter(view, model, cancellationToken);
            return presenter;
        }
    }
}
