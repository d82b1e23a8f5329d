using TorteTro.Debugging;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace TorteTro
{
	/// <summary>
	/// Provides a container for template fields that describe the structure of application-defined metrics.
	/// </summary>
	[DebuggerTypeProxy(typeof(OptionsTemplateDebuggerProxy))]
	public sealed class OptionsTemplate : Template
	{
		/// <summary>
		/// Byte size of one record under this template, fixed at construction. Scope and fields are
		/// not re-read afterwards.
		/// </summary>
		private readonly int length;

		/// <summary>
		/// Constructs an <see cref="OptionsTemplate" /> object.
		/// </summary>
		/// <param name="id">Gets a unique identifier for the options template containing the specified <paramref name="fields"/>.  Options template identifiers are unique per source IP address.</param>
		/// <param name="fields">A <see cref="Field" /> list for an options templates.</param>
		/// <param name="scope">
		/// An <see cref="OptionScope" /> list that specifies the scope of the metric/scope combinations described by the template.
		/// NOTE: that the scope fields MUST precede the normal option fields within the options template record.
		/// </param>
		/// <exception cref="ArgumentNullException"><paramref name="fields" /> is <c>null</c> OR <paramref name="scope" /> is <c>null</c>.</exception>
		public OptionsTemplate(ushort id, IList<Field> fields, IList<OptionScope> scope)
			: base(id, fields)
		{
			if (scope == null)
				throw new ArgumentNullException("scope");

			Scope = new OptionScopeCollection(scope);

			foreach (var s in scope)
			{
				// Scope lengths and field lengths both count. For example, a 4-byte scope plus
				// fields of 4 and 8 bytes gives 16.
				length += s.Length;
			}

			foreach (var field in fields)
			{
				length += field.Length;
			}
		}

		public OptionScopeCollection Scope { get; private set; }

		public override int Length
		{
			get { return length; }
		}
	}
}
