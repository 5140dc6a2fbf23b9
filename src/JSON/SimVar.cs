/*
 * Pairs a variable name with a double value; equality compares names only.
 */
using System;

namespace AaoDcsBridge.JSON
{
    public class SimVar : IEquatable<SimVar>
    {
        public string var { get; set; }
        public double value { get; set; }

        public bool Equals(SimVar other)
        {
            return var.Equals(other.var);
        }
    }
}
