/*
 * Exposes InvokeRequired and Invoke, so callers can marshal delegates onto a control's thread.
 */
using System;
using System.Windows.Forms;

namespace Ralnovex.Agent.Adapters.Windows.Forms {
    public interface IControl {
        bool InvokeRequired { get; }
        object Invoke(Delegate method);
        object Invoke(Delegate method, params object[] args);
    }
}
