/*
 * Exposes a single read-write ShowLinks flag.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using JetBrains.Annotations;

namespace Ralnovex.Driver
{
    public interface ILinkSettings
    {
        bool ShowLinks { get; set; }
    }
}
