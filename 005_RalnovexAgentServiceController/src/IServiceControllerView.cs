/*
 * The controller window as a presenter sees it. The view holds its presenter and exposes an enable
 * flag for each command. It shows status texts, agent details, notifications, and the connection
 * state with its server address and tooltip.
 */
using System;

namespace Ralnovex.Agent.Service.Controller
{
    public interface IServiceControllerView : IDisposable
    {
        IServiceControllerPresenter Presenter { get; set; }

        bool StartEnabled { get; set; }

        bool StopEnabled { get; set; }

        bool RestartEnabled { get; set; }

        bool ResetActivationCodeEnabled { get; set; }

        void ShowNotification(string caption, string text, NotificationIcon icon);

        void SetAgentIdentifierText(string identifier);

        void SetAgentNameText(string name);

        void SetConnectionStatusText(Uri serverAddress, string statusText, string toolTipText);

        void SetStatusText(string statusText);
    }
}
