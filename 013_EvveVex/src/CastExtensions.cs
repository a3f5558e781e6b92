using System;

namespace EvveVex
{
    
    /// <summary>
    /// Provides extension method for simpler casting.
    /// </summary>
    public static class CastExtensions
    {

        /// <summary>
        /// Casts an object to a specific type.
        /// </summary>
        /// <typeparam name="T">The type to cast to.</typeparam>
        /// <param name="value">The value to cast.</param>
        /// <returns>The casted object, or null.</returns>
        public static T As<T>(this object value) where T : class
        {
            // The 'as' operator yields null both when value is null and when it is not a T, so
            // callers cannot tell those two cases apart from the result.
            T casted = value as T;
            return casted;
        }

        /// <summary>
        /// Cast an object to a specific type and perform an action on it, if succeeded.
        /// </summary>
        /// <typeparam name="T">The type to cast to.</typeparam>
        /// <param name="value">The value to cast.</param>
        /// <param name="action">The casted object.</param>
        /// <returns>True, if successfully and action performed, False otherwise/</returns>
        public static bool DoIf<T>(this object value, Action<T> action) where T : class
        {
            // The action runs only on a successful cast. A null value or one of another type
            // returns false and leaves the action uncalled.
            T casted = value as T;
            if (casted != null)
            {
                action(casted);
                return true;
            }
            else
                return false;
        }

    }
}
