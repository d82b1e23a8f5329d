/*
 * Immutable record of an organization's id, name and queryable flag, built only inside this
 * assembly and compared by value.
 */
using System.Diagnostics;

namespace Ralnovex.Agent.Driver.WiFi.Meraki
{
    [DebuggerDisplay("ID: {Id} Name: {Name} IsQueryable: {IsQueryable}")]
    public sealed class Organization
    {
        internal Organization(string id, string name, bool isQueryable)
        {
            this.Id = id;
            this.Name = name;
            this.IsQueryable = isQueryable;
        }

        #region Public properties

        public string Id { get; }

        public string Name { get; }

        public bool IsQueryable { get; }

        #endregion

        #region Public methods

        /// <summary>
        /// Equal only when all three properties match, so the same id with a different name or flag
        /// counts as a different organization.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is Organization organization
                   && this.Id == organization.Id
                   && this.Name == organization.Name
                   && this.IsQueryable == organization.IsQueryable;
        }

        /// <summary>
        /// Hashing by Id alone stays consistent with Equals because equal objects share an Id; a
        /// null Id throws here.
        /// </summary>
        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }

        #endregion
    }
}
