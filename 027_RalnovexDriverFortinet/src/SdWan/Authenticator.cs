/*
 * Tracks a login session with a FortiManager API client: it logs in on demand, renews the session
 * once it is 30 minutes old, and pauses attempts for a minute after a failure. LoginAsync is the
 * entry point. When already logged in it calls ReauthenticateAsync, which runs LogoutAsync and
 * then LoginAsync again; that second pass does a fresh login because logout cleared the flag.
 * lastLogin drives renewal and lastLoginAttempt drives back-off.
 */
using Ralnovex.Driver.Fortinet.Api;
using log4net;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Ralnovex.Driver.Fortinet.SdWan
{
  public sealed class Authenticator
  {
    #region Private Readonly Fields

    private readonly IFortinetApi api;

    #endregion Private Readonly Fields

    #region Public Properties

    public bool isAuthenticated { get { return isLoggedIn; } }

    #endregion Public Properties

    #region Public Constructors

    public Authenticator(IFortinetApi api)
    {
      this.api = api ?? throw new ArgumentNullException(nameof(api));
    }

    #endregion Public Constructors

    #region Internal Methods

    internal async Task<bool> LoginAsync(CancellationToken cancellationToken)
    {
      // lastLoginAttempt is set only on failure and starts at DateTime.MinValue, so the first call
      // passes the back-off check. After a failure at 10:00:00, a call at 10:00:30 returns false
      // without touching the API, while a call at 10:01:00 tries again.
      var now = DateTime.UtcNow;

      // Backout before initial connect if interval not met
      if (now - lastLoginAttempt < connectBackOffInterval) return false;

      // Connect to device
      try
      {
        if (!isLoggedIn)
        {
          await api.LoginAsync(cancellationToken);
          lastLogin = now;
        }
        else if (!await ReauthenticateAsync(cancellationToken)) return false;

        isLoggedIn = true;
        return true;
      }
      catch (Exception ex)
      {
        // Recording the time here starts the one-minute back-off, and clearing the flag makes the
        // next attempt a fresh login rather than a renewal.
        lastLoginAttempt = now;
        log.Warn($"Unable to connect to FortiManager device: {api.BaseUri}", ex);
        isLoggedIn = false;
        return false;
      }
    }

    internal async Task LogoutAsync()
    {
      using (var cancellationTokenSource = new CancellationTokenSource(logoutTimeout))
      {
        var cancellationToken = cancellationTokenSource.Token;

        try
        {
          await api.LogoutAsync(cancellationToken);
        }
        catch(Exception ex)
        {
          log.Warn("Error logging out", ex);
        }

        // The flag is cleared even when the API call throws or the 5-second timeout cancels it.
        isLoggedIn = false;
      }
    }

    internal async Task<bool> ReauthenticateAsync(CancellationToken cancellationToken)
    {
      // Reauthenticate
      if ((DateTime.UtcNow - lastLogin) < reconnectInterval) return true;

      try
      {
        log.InfoFormat("Reauthenticating after {0}", reconnectInterval);
        await LogoutAsync();
        return await LoginAsync(cancellationToken);
      }
      catch (Exception ex)
      {
        log.Error("Reauthenticate error", ex);
        return false;
      }
    }

    #endregion Internal Methods

    #region Private Static Fields

    private static readonly ILog log = LogManager.GetLogger("SdWan.Api.Fortinet");

    public static readonly TimeSpan logoutTimeout = TimeSpan.FromSeconds(5);
    private static TimeSpan connectBackOffInterval = TimeSpan.FromMinutes(1);

    private static readonly TimeSpan reconnectInterval = TimeSpan.FromMinutes(30);

    #endregion Private Static Fields

    #region Private Fields

    private DateTime lastLogin;
    private DateTime lastLoginAttempt;
    private bool isLoggedIn = false;

    #endregion Private Fields
  }
}
