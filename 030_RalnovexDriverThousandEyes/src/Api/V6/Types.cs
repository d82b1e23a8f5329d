namespace Ralnovex.Driver.ThousandEyes.Api.V6
{
	using System;
	using System.Diagnostics;
	using Newtonsoft.Json;
	using Ralnovex.Driver.ThousandEyes.Api.V6.Agents;
	using Ralnovex.Driver.ThousandEyes.Api.V6.Tests;

	internal static class DtoExtensions
	{
		/// <summary>
		/// Always returns a new array when either input is non-null, so callers never share storage
		/// with an input. Returns null only when both inputs are null.
		/// </summary>
		public static T[] Append<T>(this T[] first, T[] second)
		{
			if (first == null && second == null)
			{
				return null;
			}

			if (first == null)
			{
				// A null side is treated as empty, but the result is still a copy.
				var secondCopy = new T[second.Length];
				Array.Copy(second, 0, secondCopy, 0, second.Length);

				return secondCopy;
			}

			if (second == null)
			{
				var firstCopy = new T[first.Length];
				Array.Copy(first, 0, firstCopy, 0, first.Length);

				return firstCopy;
			}

			// If `first` and `second` are empty...
			if (first.Length == 0 && second.Length == 0)
			{
				return new T[0];
			}

			// Create a new array that can contain both `first` and `second`.
			var all = new T[first.Length + second.Length];

			// Copy the contents of `first`.
			Array.Copy(first, all, first.Length);

			// Copy the contents of `second`.
			Array.Copy(second, 0, all, first.Length, second.Length);

			// Return the merged array.
			return all;
		}

		/// <summary>
		/// Gets the upload IP address of the agent.
		/// </summary>
		/// <param name="agent">The agent to get the IP address for.</param>
		/// <returns>The upload agent's IP address as a string.</returns>
		public static string GetIP(this Agent agent)
		{
			if (agent == null)
			{
				throw new ArgumentNullException(nameof(agent));
			}

			// Get the upload IP address. We're informally assuming that the first IP
			// listed is the upload IP and that the balance of addresses, if any, are proxy
			// IPs or IPs assigned to NICs installed on the agent host (common in virtual
			// environments, where individual agent machines may be assigned multiple IP addresses for
			// monitoring different L3 network connections).
			//
			// See also, http://answers.thousandeyes.com/entries/53458-agent-upload-address-not-showing-on-ip-address-field
			string address = (agent.IPAddresses != null && agent.IPAddresses.Length > 0)
				? agent.IPAddresses[0]
				: "127.0.0.1";

			return address;
		}

		/// <summary>
		/// Gets a value indicating whether a test is a HTTP server test.
		/// </summary>
		/// <param name="test">The test to evalute</param>
		/// <returns>Returns true if the test is a HTTP server test, otherwise false.</returns>
		public static bool IsHttpServerTest(this Test test)
		{
			if (test == null)
			{
				throw new ArgumentNullException(nameof(test));
			}

			return test is HttpServerTest;
		}

		/// <summary>
		/// Gets a value indicating whether a test is a MOS test.
		/// </summary>
		/// <param name="test">The test to evalute</param>
		/// <returns>Returns true if the test is a MOS test, otherwise false.</returns>
		public static bool IsMosTest(this Test test)
		{
			if (test == null)
			{
				throw new ArgumentNullException(nameof(test));
			}

			return test is RtpVoiceTest;
		}

		/// <summary>
		/// Gets a value indicating whether a test is a ping test.
		/// </summary>
		/// <param name="test">The test to evalute</param>
		/// <returns>Returns true if the test is a ping test, otherwise false.</returns>
		public static bool IsPingTest(this Test test)
		{
			if (test == null)
			{
				throw new ArgumentNullException(nameof(test));
			}

			// A test is treated as ping only when it is an agent-to-server test using ICMP; other
			// protocols of the same test type are not.
			AgentToServerTest agentTest = test as AgentToServerTest;

			return agentTest != null && agentTest.Protocol == AgentToServerProtocol.Icmp;
		}

		/// <summary>
		/// Gets a value indicating whether a test is of a supported type.
		/// </summary>
		/// <param name="test">The test to evaluate.</param>
		/// <returns>Returns true if the test is of a supported type, otherwise false.</returns>
		public static bool IsSupportedTestType(this Test test)
		{
			if (test == null)
			{
				throw new ArgumentNullException(nameof(test));
			}

			// Only ping and HTTP server tests are supported; MOS tests are recognised but
			// excluded.
			return IsPingTest(test) || IsHttpServerTest(test);
		}
	}

	/// <summary>
	/// Provides information about paginated data.
	/// </summary>
	[DebuggerDisplay(@"\{Current: {Current}, Next: {Next != null}\}")]
	public sealed class Pages
	{
		/// <summary>
		/// Gets the one-based index of the current page.
		/// </summary>
		public int Current { get; set; }

		/// <summary>
		/// Gets a link to the next paginated response,
		/// if any.
		/// </summary>
		public string Next { get; set; }
	}
}
