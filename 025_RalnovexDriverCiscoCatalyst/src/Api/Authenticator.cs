/*
 * Logs in to an HTTP service with form credentials and tracks whether a session is active. A login
 * first logs out any current session, posts the username and password to the security-check
 * endpoint, then fetches a token and accepts the login only if the token matches the hex pattern.
 * The public async methods run all login and logout work through one semaphore, so the Internal
 * methods expect their caller to hold it. IsUnauthenticatedResponse spots a login form in a reply,
 * and ReauthenticateAsync forces a new login at most once a minute.
 */
using log4net;
using Polly;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Ralnovex.Driver.Policies;

namespace Ralnovex.Driver.CiscoCatalyst.Api
{
	internal sealed class Authenticator : IDisposable
	{
		private static readonly Uri getTokenUrl = new Uri("/dataservice/client/token", UriKind.Relative);
		private static readonly Uri logoutUri = new Uri("/logout?nocache", UriKind.Relative);
		private static readonly Uri securityCheckUrl = new Uri("/j_security_check", UriKind.Relative);

		/// <summary>
		/// The token must be 10 to 200 hex digits and nothing else, so an HTML page returned
		/// instead of a token fails the login.
		/// </summary>
		private static readonly Regex tokenRegex =
			new Regex("^[a-fA-F0-9]{10,200}$", RegexOptions.Compiled);

		/// <summary>
		/// One slot, so only one of AuthenticateAsync, LogoutAsync and ReauthenticateAsync can
		/// change the session at a time.
		/// </summary>
		private readonly SemaphoreSlim authSemaphore;
		private readonly HttpClient client;
		private readonly string contextName;
		private readonly Dictionary<string, string> credentials;
		private readonly IAsyncPolicy<HttpResponseMessage> policy;
		private readonly ILog log;
		/// <summary>
		/// Set only after a token passes the pattern, and cleared by every logout attempt,
		/// including the one at the start of each login.
		/// </summary>
		private bool authenticated;
		private bool disposed;
		/// <summary>
		/// Written only by ReauthenticateAsync, and it starts at DateTime.MinValue, so the first
		/// reauthentication always runs.
		/// </summary>
		private DateTime lastAuthentication;

		public Authenticator(string username, string password, IAsyncPolicy<HttpResponseMessage> policy, HttpClient client, string contextName, ILog log)
		{
			if (string.IsNullOrEmpty(username))
			{
				throw new ArgumentNullException(nameof(username));
			}
			
			if (string.IsNullOrEmpty(password))
			{
				throw new ArgumentNullException(nameof(password));
			}

			// The keys are the form field names that the security-check endpoint receives.
			credentials = new Dictionary<string, string>
			              {
				              { "j_username", username },
				              { "j_password", password }
			              };
			authSemaphore = new SemaphoreSlim(1, 1);

			this.policy = policy ?? throw new ArgumentNullException(nameof(policy));
			this.client = client ?? throw new ArgumentNullException(nameof(client));
			this.contextName = contextName;
			this.log = log ?? throw new ArgumentNullException(nameof(log));
		}

		public async Task AuthenticateAsync(CancellationToken cancellationToken)
		{
			if (disposed)
			{
				throw new ObjectDisposedException(nameof(AuthenticateAsync));
			}

			await authSemaphore.WaitAsync(cancellationToken)
			                   .ConfigureAwait(continueOnCapturedContext: false);

			try
			{
				// Checked after the semaphore is acquired, so callers that were waiting return
				// once the first caller has logged in.
				if (authenticated)
				{
					return;
				}

				await AuthenticateInternalAsync(cancellationToken)
					.ConfigureAwait(continueOnCapturedContext: false);
			}
			finally
			{
				authSemaphore.Release();
			}
		}

		public bool isAuthenticated => authenticated;

		public void Dispose()
		{
			if (disposed)
			{
				return;
			}

			authSemaphore?.Dispose();
			disposed = true;
		}

		public bool IsUnauthenticatedResponse(string content)
		{
			if (disposed)
			{
				throw new ObjectDisposedException(nameof(AuthenticateAsync));
			}

			// A reply that mentions the login field is taken to be the login form, which means the
			// session is no longer valid.
			return content.IndexOf("j_username", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public async Task LogoutAsync(CancellationToken cancellationToken)
		{
			if (disposed)
			{
				throw new ObjectDisposedException(nameof(AuthenticateAsync));
			}

			await authSemaphore.WaitAsync(cancellationToken)
			                   .ConfigureAwait(continueOnCapturedContext: false);

			try
			{
				await LogoutInternalAsync(cancellationToken)
					.ConfigureAwait(continueOnCapturedContext: false);
			}
			finally
			{
				authSemaphore.Release();
			}
		}
		
		public async Task ReauthenticateAsync(CancellationToken cancellationToken)
		{
			if (disposed)
			{
				throw new ObjectDisposedException(nameof(AuthenticateAsync));
			}

			await authSemaphore.WaitAsync(cancellationToken)
			                   .ConfigureAwait(continueOnCapturedContext: false);

			try
			{
				// Captured before the request, so the one-minute window starts when the attempt
				// starts. For example, a run at 10:00:00 that takes 5 s causes a call at 10:00:50
				// to be skipped.
				var now = DateTime.UtcNow;
				var timeSinceLast = now - lastAuthentication;
				if (timeSinceLast < TimeSpan.FromMinutes(1))
				{
					return;
				}

				await AuthenticateInternalAsync(cancellationToken)
					.ConfigureAwait(continueOnCapturedContext: false);

				// This is reached only on success, so after a failed attempt the next call tries
				// again at once.
				lastAuthentication = now;
			}
			finally
			{
				authSemaphore.Release();
			}
		}

		private async Task AuthenticateInternalAsync(CancellationToken cancellationToken)
		{
			string responseText;
			try
			{
				// Logging out first drops any existing session so that the login starts fresh. It
				// does nothing when not authenticated.
				await LogoutInternalAsync(cancellationToken)
					.ConfigureAwait(continueOnCapturedContext: false);
				await client.PostAsync(
				                       securityCheckUrl,
				                       () => new FormUrlEncodedContent(credentials),
				                       policy, contextName, log, cancellationToken)
				            .ConfigureAwait(continueOnCapturedContext: false);

				var response = await client.GetAsync(getTokenUrl, policy, cancellationToken)
				                           .ConfigureAwait(continueOnCapturedContext: false);
				responseText = await response.ReadContentAsync()
				                             .ConfigureAwait(continueOnCapturedContext: false);
			}
			catch (Exception e)
			{
				// Any failure, cancellation included, reaches the caller as an
				// AuthenticationException that wraps the cause, and the flag stays false.
				throw new System.Security.Authentication.AuthenticationException("Could not authenticate", e);
			}

			if (!tokenRegex.IsMatch(responseText))
			{
				throw new System.Security.Authentication.AuthenticationException(
					"Could not authenticate. A valid token was not returned.");
			}

			authenticated = true;
		}

		private async Task LogoutInternalAsync(CancellationToken cancellationToken = default)
		{
			try
			{
				if (!authenticated)
				{
					return;
				}
				
				await client.GetAsync(logoutUri,
				                      policy,
				                      contextName: contextName,
				                      log: log,
				                      cancellationToken)
				            .ConfigureAwait(continueOnCapturedContext: false);
			}
			finally
			{
				// Runs in finally, so the flag is cleared even when the logout request fails or is
				// cancelled.
				authenticated = false;
			}
		}
	}
}
