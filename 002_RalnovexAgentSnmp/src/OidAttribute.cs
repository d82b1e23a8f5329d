using System;

namespace Ralnovex.Agent.Snmp
{
    /// <summary>
    /// The object identifier a MIB class or property maps to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property)]
    public class OidAttribute : Attribute
    {
        public OidAttribute(string oid)
        {
            Oid = oid;
        }

        public string Oid { get; }

        public override string ToString() => Oid;
    }
}
