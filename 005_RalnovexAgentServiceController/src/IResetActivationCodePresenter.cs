/*
 * Lets an activation code dialog ask for its entered code to be checked.
 */
namespace Ralnovex.Agent.Service.Controller
{
    public interface IResetActivationCodePresenter
    {
        void ValidateActivationCode(IResetActivationCodeView view);
    }
}
