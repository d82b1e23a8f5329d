/*
 * Contract for a component that can start, stop, pause and resume, and that raises an event
 * requesting configuration.
 */
using System;
using System.ComponentModel.DataAnnotations;
using JetBrains.Annotations;

namespace Ralnovex.Driver
{
    public interface IControllable
    {
        event EventHandler ConfigurationRequested;

        void Pause();

        void Resume();

        void Start();

        void Stop();
    }
}
