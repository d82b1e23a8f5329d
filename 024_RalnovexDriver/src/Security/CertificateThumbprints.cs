using System.Collections.Concurrent;
using System;
using System.Net;
using System.Net.Security;
using log4net;

namespace Ralnovex.Driver.Security
{
	/// <summary>
	/// This holds a process-wide, case-insensitive set of approved certificate thumbprints, used
	/// when normal TLS validation fails.
	/// </summary>
	public static class CertificateThumbprints
	{
		private static readonly ILog log = LogManager.GetLogger("CertificateThumbprints");

		/// <summary>
		/// Only the keys matter; the bool values are always true.
		/// </summary>
		private static readonly ConcurrentDictionary<string, bool> thumbprints =
			new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Adds the specified thumbprint.
        /// </summary>
        /// <param name="thumbprint">The thumbprint.</param>
        public static void Add(string thumbprint)
		{
			if (!IsFormatValid(thumbprint))
				throw new FormatException("The thumbprint is not in a valid format.");

			// Spaces are removed so that thumbprints copied in grouped form match the hash string.
			// Adding a duplicate is a no-op.
			thumbprints.TryAdd(thumbprint.Replace(" ", string.Empty), true);
		}

		/// <summary>
		/// Configures the certificate validation.
		/// </summary>
		public static void Configure()
		{
			// These settings affect every ServicePointManager connection in the process, not just
			// this library's.
			ServicePointManager.DefaultConnectionLimit = 10;
			ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

			// The handler is added with +=, so each call to Configure registers another copy.
			ServicePointManager.ServerCertificateValidationCallback += (sender, cert, chain, sslPolicyErrors) =>
			{
				// no errors means certificate is valid (normal operation for LAN)
				// (assumes sending/receiving party is on the same LAN)
				if (sslPolicyErrors == SslPolicyErrors.None)
					return true;

				// The hash string has no spaces, which matches the stored form.
				var thumbprint = cert.GetCertHashString();
				var result = Contains(thumbprint);

				if (!result)
				{
					var source = GetSource(sender);
					log.WarnFormat("Certificate from {0} with thumbprint {1} is not trusted.", source, thumbprint);
				}

				// A certificate with policy errors is accepted only if its thumbprint is on the
				// list; otherwise a warning is logged.
				return result;
			};
		}

		/// <summary>
		/// Contains the specified thumbprint.
		/// </summary>
		/// <param name="thumbprint">The thumbprint.</param>
		/// <returns>True, if the thumbprint is contained in the list of known thumbprints; otherwise, False.</returns>
		/// <exception cref="System.FormatException">The thumbprint is not in a valid format.</exception>
		public static bool Contains(string thumbprint)
		{
			if (!IsFormatValid(thumbprint))
				throw new FormatException("The thumbprint is not in a valid format.");

			return thumbprints.ContainsKey(thumbprint.Replace(" ", string.Empty));
		}

        /// <summary>
        /// Checks whether the format of the specified thumbprint is valid.
        /// </summary>
        /// <param name="thumbprint">The thumbprint.</param>
        /// <returns>True, if the thumbprint is valid; otherwise, false.</returns>
        public static bool IsFormatValid(string thumbprint) =>
            !string.IsNullOrEmpty(thumbprint);

        /// <summary>
        /// Removes the specified thumbprint.
        /// </summary>
        /// <param name="thumbprint">The thumbprint.</param>
        /// <returns>True, if the thumbprint was removed; otherwise, false.</returns>
        /// <exception cref="System.FormatException">The thumbprint is not in a valid format.</exception>
        public static bool Remove(string thumbprint)
		{
			if (!IsFormatValid(thumbprint))
				throw new FormatException("The thumbprint is not in a valid format.");

			return thumbprints.TryRemove(thumbprint.Replace(" ", string.Empty).ToUpper(), out var _);
		}

        private static string GetSource(object sender)
        {
            // A WebRequest sender is reported by its URI; any other sender is cast to string.
            if (sender is WebRequest request)
                return request.RequestUri.ToString();
            return (string)sender;
        }
    }
}
