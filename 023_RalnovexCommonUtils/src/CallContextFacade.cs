/*
 * Gives one process-wide named property store whose backing is chosen once, when the type is first
 * used, from whether ReflectedHttpContext reports an ASP.NET host. The plain variant keeps values
 * in the logical call context; the web variant keeps them in the current request's Items
 * dictionary and falls back to the logical call context whenever no request is current. In both
 * variants, assigning null removes the entry instead of storing null.
 */
using System.Runtime.Remoting.Messaging;

namespace Ralnovex.Common.Utils
{
    public abstract class CallContextFacade
    {
        /// <summary>
        /// Set only by the static constructor, so the chosen variant holds for the lifetime of the
        /// AppDomain.
        /// </summary>
        static readonly CallContextFacade callContext;

        static CallContextFacade()
        {
            if (ReflectedHttpContext.IsHosted)
            {
                callContext = new WebCallContext();
            }
            else
            {
                callContext = new StandardCallContext();
            }
        }

        /// <summary>
        /// Returns a property store based on the local call context
        /// </summary>
        public static CallContextFacade Properties
        {
            get
            {
                return callContext;
            }
        }

        /// <summary>
        /// Private, so only the nested classes can derive and Properties is the only way to get an
        /// instance.
        /// </summary>
        CallContextFacade() { }

        /// <summary>
        /// Gets or sets the property with the specified name.
        /// </summary>
        public virtual object this[string name]
        {
            get
            {
                return CallContext.LogicalGetData(name);
            }
            set
            {
                // A null value frees the slot, so reading a removed name and reading an unset name
                // both give null.
                if (value == null)
                {
                    this.Remove(name);
                    return;
                }
                CallContext.LogicalSetData(name, value);
            }
        }

        /// <summary>
        /// Removes any object stored under <paramref name="name"/>.
        /// </summary>
        public virtual void Remove(string name)
        {
            CallContext.FreeNamedDataSlot(name);
        }

        sealed class StandardCallContext : CallContextFacade { }

        sealed class WebCallContext : CallContextFacade
        {
            /// <summary>
            /// Gets or sets the property with the specified name.
            /// </summary>
            public override object this[string name]
            {
                get
                {
                    // Checked on every access because Items is null when no request is current,
                    // and then the logical call context is used.
                    var items = ReflectedHttpContext.CurrentItems;
                    if (items != null)
                    {
                        return items[name];
                    }

                    return base[name];
                }
                set
                {
                    var items = ReflectedHttpContext.CurrentItems;
                    if (items == null)
                    {
                        base[name] = value;
                        return;
                    }

                    // Keeps the base rule that null removes the entry, here from the request
                    // dictionary.
                    if (value == null)
                    {
                        items.Remove(name);
                    }
                    else
                    {
                        items[name] = value;
                    }
                }
            }

            /// <summary>
            /// Removes any object stored under <paramref name="name"/>.
            /// </summary>
            public override void Remove(string name)
            {
                var items = ReflectedHttpContext.CurrentItems;
                if (items == null)
                {
                    base.Remove(name);
                    return;
                }

                items.Remove(name);
            }
        }
    }
}
