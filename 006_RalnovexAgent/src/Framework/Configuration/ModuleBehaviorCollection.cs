/*
 * Lets the configuration system read a list of moduleBehavior elements into ModuleBehavior objects
 * and enumerate them typed, with entries told apart by the key GetElementKey gives.
 */
using System.Collections.Generic;
using System.Configuration;

namespace Ralnovex.Agent.Framework.Configuration
{
    [ConfigurationCollection(typeof(ModuleBehavior), AddItemName = "moduleBehavior")]
    public sealed class ModuleBehaviorCollection : ConfigurationElementCollection, IEnumerable<ModuleBehavior>
    {
        protected override ConfigurationElement CreateNewElement()
        {
            return new ModuleBehavior();
        }

        /// <summary>
        /// The default behaviour has no module name, so it is keyed apart from every module.
        /// </summary>
        protected override object GetElementKey(ConfigurationElement element)
        {
            var behavior = (ModuleBehavior)element;
            // Any element with IsDefaultBehavior set gets the key "*" whatever its moduleName, so
            // all default entries share one key, while the others are keyed by their module name.
            return behavior.IsDefaultBehavior ? "*" : behavior.ModuleName;
        }

        /// <summary>
        /// Hides the base's untyped enumerator and casts each element lazily as the caller reaches
        /// it.
        /// </summary>
        public new IEnumerator<ModuleBehavior> GetEnumerator()
        {
            var enumerator = base.GetEnumerator();
            while (enumerator.MoveNext())
            {
                yield return (ModuleBehavior)enumerator.Current;
            }
        }
    }
}
