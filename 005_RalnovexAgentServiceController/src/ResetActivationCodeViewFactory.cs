/*
 * Creates a new ResetActivationCodeView on each call, returned through its view interface.
 */
namespace Ralnovex.Agent.Service.Controller
{
    public class ResetActivationCodeViewFactory : IResetActivationCodeViewFactory
    {
        public IResetActivationCodeView Create()
        {
            return new ResetActivationCodeView();
        }
    }
}
