/*
 * Supplies ActivationCode.Parse as the Parse step of the StringJsonConverter base for
 * ActivationCode values.
 */
using Ralnovex.Agent.Security;


namespace Ralnovex.Agent.Serialisation
{
    public class ActivationCodeJsonConverter : StringJsonConverter<ActivationCode>
    {
        protected override ActivationCode Parse(string value)
        {
            return ActivationCode.Parse(value);
        }
    }
}
