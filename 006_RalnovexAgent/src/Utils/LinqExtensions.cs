/*
 * Adds a left outer join built from GroupJoin and SelectMany: each outer item is paired with every
 * matching inner item, or once with default(TInner) when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;


namespace Ralnovex.Agent.Utils
{
    public static class LinqExtensions
    {
        public static IEnumerable<TResult> LeftOuterJoin<TOuter, TInner, TKey, TResult>(this IEnumerable<TOuter> outer, IEnumerable<TInner> inner,
            Func<TOuter, TKey> outerKeySelector, Func<TInner, TKey> innerKeySelector, Func<TOuter, TInner, TResult> resultSelector)
            where TOuter : class
        {
            // Example: outer A(1), B(2) and inner x(1), y(1) give (A,x), (A,y) and (B,default), in
            // outer order.
            return outer
                .GroupJoin(inner, outerKeySelector, innerKeySelector, (left, right) => new { left, right })
                .SelectMany(right => right.right.DefaultIfEmpty(), (left, right) => resultSelector(left.left, right));
        }
    }
}
