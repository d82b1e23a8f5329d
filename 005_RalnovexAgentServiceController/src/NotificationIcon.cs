/*
 * The kind of icon passed with each ShowNotification call.
 */
namespace Ralnovex.Agent.Service.Controller
{
    public enum NotificationIcon
    {
        None,
        Info,
        Warning,
        Error,
    }
}
