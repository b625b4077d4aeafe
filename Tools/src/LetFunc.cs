/*
 * Extension methods that pass any value to a delegate and return the delegate's result, the value
 * itself, or nothing.
 */
using System;

namespace Tools
{
    public static class LetFunc
    {
        public static R Let<T, R>(this T @this, Func<T, R> block)
        {
            return block.Invoke(@this);
        }

        public static T Apply<T>(this T @this, Action<T> block)
        {
            block(@this);
            return @this;
        }

        public static void Let<T>(this T @this, Action<T> block)
        {
            block(@this);
        }

        public static void LetIfNotNull<T>(this T @this, Action<T> just)
        {
            // For non-nullable value types this test is always true, so just always runs.
            if (@this != null) just(@this);
        }
    }
}
