/*
 * Pairs a variable name with a string value; equality compares names only, and length() adds a
 * fixed 24 to both string lengths.
 */
using System;

namespace AaoDcsBridge.JSON
{
    public class SimStringVar : IEquatable<SimStringVar>
    {
        public string var { get; set; }
        public string value { get; set; }

        public int length()
        {
            return var.Length + value.Length + 24;
        }

        public bool Equals(SimStringVar other)
        {
            return var.Equals(other.var);
        }
    }
}
