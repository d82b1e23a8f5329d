using System;
using System.Windows.Forms;

namespace Ralnovex.Agent.Service.Controller
{
  internal static class ControlExtensions
  {
    public static T InvokeIfRequired<T>(this Control control, Func<T> function)
    {
      // Invoke blocks until the delegate has run on the control's UI thread, and rethrows its
      // exception to the caller here.
      // Before the window exists there is no thread to invoke on; the call then runs here, as
      // InvokeRequired reports on Windows.
      if (control.InvokeRequired && control.IsHandleCreated)
      {
        return (T)control.Invoke(function);
      }

      return function();
    }

    public static void InvokeIfRequired(this Control control, Action function)
    {
      if (control.InvokeRequired && control.IsHandleCreated)
      {
        control.Invoke(function);
      }
      else
      {
        function();
      }
    }
  }
}
