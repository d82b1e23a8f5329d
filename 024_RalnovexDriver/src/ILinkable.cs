/*
 * Exposes a settable Uri link.
 */
using System;
using JetBrains.Annotations;

namespace Ralnovex.Driver
{
    public interface ILinkable
    {
        Uri Link { get; set; }
    }
}
