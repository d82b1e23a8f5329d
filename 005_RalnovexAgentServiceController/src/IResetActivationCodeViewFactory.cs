/*
 * Supplies activation code dialog views through Create.
 */
namespace Ralnovex.Agent.Service.Controller
{
    public interface IResetActivationCodeViewFactory
    {
        IResetActivationCodeView Create();
    }
}
