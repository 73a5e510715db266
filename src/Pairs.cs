using System;
using System.Collections.Generic;

namespace zalrador
{
    /// <summary>
    /// The decoded header fields of a message in the order mail gives them. Names keep their
    /// spelling ("From", "Date"); look-ups ignore case and return the first match.
    /// </summary>
    [Serializable]
    public class Pairs
    {
        private List<string> names = new List<string>();
        private List<string> values = new List<string>();

        public void Add(string name, string value)
        {
            names.Add(name);
            values.Add(value);
        }

        /// <summary>
        /// False and a null value when no field has that name.
        /// </summary>
        public bool TryGetValue(string name, out string value)
        {
            for (int i = 0; i < names.Count; i++)
            {
                if (string.Equals(names[i], name, StringComparison.OrdinalIgnoreCase))
                {
                    value = values[i];
                    return true;
                }
            }
            value = null;
            return false;
        }

        public int Count()
        {
            return names.Count;
        }

        public void get(int i, out string name, out string value)
        {
            name = names[i];
            value = values[i];
        }
    }
}
