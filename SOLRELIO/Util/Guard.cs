/*
 * Argument checks that throw at the start of a method: ArgumentNullException for null,
 * ArgumentException for an empty string or collection, each with the parameter name passed in.
 */
using System;
using System.Collections;

namespace SOLRELIO.Util
{
    public static class Guard
    {
        public static void ArgumentNotNull(object argument, string name)
        {
            if (argument == null)
                throw new ArgumentNullException(name);
        }

        public static void StringNotNullOrEmpty(string argument, string name)
        {
            if (string.IsNullOrEmpty(argument))
                throw new ArgumentException("Value can not be null or empty.", name);
        }

        public static void CollectionNotNullOrEmpty(ICollection argument, string name)
        {
            ArgumentNotNull(argument, name);
            // A null collection has already failed in ArgumentNotNull, so Count is read only on a
            // real collection.
            if (argument.Count == 0)
                throw new ArgumentException("Collection can not be empty.", name);
        }
    }
}
