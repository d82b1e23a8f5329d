/*
 * String-keyed context values that can be shallow-copied and printed on one line.
 */
using System.Collections.Generic;

namespace Ralnovex.Driver.Meraki.Api.v1
{
    public class MerakiContextData : Dictionary<string,object>
    {
        public MerakiContextData()
        {
        }

        public MerakiContextData(IDictionary<string, object> data) : base(data)
        {
        }

        public MerakiContextData Clone()
        {
            // Shallow copy: the new dictionary shares the same value objects.
            return new MerakiContextData(this);
        }
        
        public override string ToString()
        {
            // Each pair prints as "[key, value]", so {a=1, b=2} gives "[a:1]\t[b:2]"; any ", "
            // inside a key or value also becomes ":".
            return string.Join("\t", this).Replace(", ", ":");
        }
    }
}
