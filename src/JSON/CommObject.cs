/*
 * JSON message exchanged over the pipes, holding lists of numeric and string variables to get, set
 * or pull, each keyed by variable name.
 */
using System.Collections.Generic;

namespace AaoDcsBridge.JSON
{
    public class CommObject
    {
        public List<SimVar> getvars { get; set; }
        public List<SimVar> setvars { get; set; }
        public List<SimVar> pulllvars { get; set; }
        public List<SimStringVar> getstringvars { get; set; }
        public List<SimStringVar> setstringvars { get; set; }
        public List<SimStringVar> pullstringlvars { get; set; }
    }
}
