/*
 * Lets an object audit itself against another object, given a caller-supplied list of
 * DeltaVariation entries.
 */
using System.Collections.Generic;

namespace Ralnovex.Common.Utils.Delta
{
    public interface IAuditableObject
    {
        void AuditObject(List<DeltaVariation> delta, object objectToCompare);
    }
}
