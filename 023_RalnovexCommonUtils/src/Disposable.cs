/*
 * Wraps an action that runs on Dispose; Null and default(Disposable) hold no action and do
 * nothing. As a struct, copies share the action, and each Dispose call runs it again.
 */
using System;

namespace Ralnovex.Common.Utils
{
    public struct Disposable : IDisposable
    {
        private static readonly Disposable @null;

        private readonly Action disposeAction;

        static Disposable()
        {
            @null = new Disposable(null);
        }

        public static Disposable Null
        {
            get
            {
                return @null;
            }
        }

        public Disposable(Action disposeAction)
        {
            this.disposeAction = disposeAction;
        }

        public void Dispose()
        {
            if (this.disposeAction != null)
                this.disposeAction();
        }
    }
}
