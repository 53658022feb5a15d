/*
 * Runs an action on every item of any sequence, in enumeration order, consuming it once.
 */
using System;
using System.Collections.Generic;

namespace Game
{
    public static class EnumerableExtension
    {
        public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
        {
            foreach (var item in items)
            {
                action(item);
            }
        }
    }
}
