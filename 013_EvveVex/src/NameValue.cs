/*
 * Pairs an optional name with a value; NameValueList adds an Add shortcut that builds the pair,
 * with the value defaulting to default(T). Names may be null.
 */
using System.Collections.Generic;

namespace EvveVex
{
    public class NameValue<T>
    {
        public string Name;
        public T Value;

        public NameValue()
        {
        }

        public NameValue(string name)
        {
            Name = name;
        }

        public NameValue(string name, T value)
        {
            Name = name;
            Value = value;
        }
    }

    public class NameValueList<T> : List<NameValue<T>>
    {
        public void Add(string name, T value = default(T))
        {
            Add(new NameValue<T>(name, value));
        }
    }
}
