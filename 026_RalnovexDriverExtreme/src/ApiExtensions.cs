/*
 * Wraps the Extreme API client's login, logout and permission check so callers get simple
 * outcomes: login reports success as a bool, logout never throws, and the permission check logs
 * each missing endpoint.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Extreme.Api;
using log4net;

namespace Ralnovex.Driver.Extreme
{
  internal static class ApiExtensions
  {
    public static async Task<bool> LoginAsync(this IExtremeApi api, Controller controller, CancellationToken cancellationToken)
    {
      try
      {
        await api.LoginAsync(controller.UserName, controller.Password, cancellationToken);
        return true;
      }
      catch (OperationCanceledException)
      {
        throw;
      }
      catch (Exception)
      {
        return false;
      }
    }

    public static async Task LogoutAsync(this IExtremeApi api, TimeSpan timeout = default)
    {
      try
      {
        // A default (zero) timeout means none was given, so 10 seconds is used; the call is
        // bounded by its own token rather than by any caller token.
        if (timeout == default(TimeSpan))
        {
          timeout = TimeSpan.FromSeconds(10);
        }

        using (CancellationTokenSource cts = new CancellationTokenSource(timeout))
        {
          await api.LogoutAsync(cts.Token);
        }
      }
      catch (Exception)
      {
      }
    }

    public static async Task<bool> CheckPermissionsAsync(this IExtremeApi api, string username, ILog log, CancellationToken cancellationToken)
    {
      // Keeps the keys whose value is false, e.g. {A:true, B:false} gives [B]; an empty list means
      // every endpoint is permitted.
      var missing = (await api.CheckPermissionsAsync(cancellationToken)).Where(permission => !permission.Value).Select(permission => permission.Key).ToList();

      if (missing.Count == 0)
      {
        return true;
      }

      if (log.IsErrorEnabled)
      {
        StringBuilder sb = new StringBuilder();
        sb.AppendFormat("User {0} does not have sufficient permission to call the following API endpoints:\n", username);
        foreach (var s in missing)
        {
          sb.AppendFormat("\t{0}\n", s);
        }
        log.Error(sb.ToString());
      }

      return false;
    }
  }
}
