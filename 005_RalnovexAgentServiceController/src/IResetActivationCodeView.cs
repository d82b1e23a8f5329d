/*
 * Modal dialog for a new activation code, which a presenter reads, validates and answers by
 * toggling OK or showing errors.
 */
using System;
using System.Windows.Forms;

namespace Ralnovex.Agent.Service.Controller
{
    public interface IResetActivationCodeView : IDisposable
    {
        string ActivationCode { get; }

        bool OkButtonEnabled { get; set; }

        void ShowValidationError(string message);

        DialogResult ShowDialog(IResetActivationCodePresenter presenter);
    }
}
