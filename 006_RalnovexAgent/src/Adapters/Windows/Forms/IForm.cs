/*
 * Form abstraction combining a window handle, invoke marshalling and disposal, with settable title
 * text and a modal ShowDialog.
 */
using System;
using System.Windows.Forms;

namespace Ralnovex.Agent.Adapters.Windows.Forms {
    public interface IForm : IWin32Window, IControl, IDisposable {
        string Text { get; set; }
        DialogResult ShowDialog(IWin32Window owner);
    }
}
