/*
 * Keeps a single lazily created cache object alongside static shared state: a 65536-byte buffer
 * and a map from address to DcsDataArea. Both AddOrUpdate overloads change only an entry already
 * in the map, and only when the new value differs, then refresh its children and return it.
 * Otherwise they return null, so callers get null both for unknown addresses and for unchanged
 * values.
 */
using System.Collections.Generic;

namespace AaoDcsBridge.DcsDefs {
    public class SimVarCache {
        private static SimVarCache _instance;
        private SimVarCache() { }

        public static SimVarCache Instance {
            get {
                if (_instance == null) {
                    _instance = new SimVarCache();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Static, so it is shared by all callers whether or not they go through Instance; 65536
        /// bytes give one byte per 16-bit address, 0 to 65535.
        /// </summary>
        public static byte[] DcsState = new byte[65536];
        public static Dictionary<int, DcsDataArea> variables = new Dictionary<int, DcsDataArea>() { };
        public DcsDataArea AddOrUpdate(int address, int value) {
            DcsDataArea dcsDataArea;
            if (variables.TryGetValue(address, out dcsDataArea)) {
                // An equal value returns null, so UpdateChildren runs only on a real change;
                // storing 5 twice gives the entry, then null.
                if (dcsDataArea.iValue == value) {
                    return null;
                }
                dcsDataArea.iValue = value;
                dcsDataArea.UpdateChildren();
                return dcsDataArea;
            }
            else { 
                // Unknown addresses are not inserted despite the method name.
                return null; 
            }
        }
        public DcsDataArea AddOrUpdate(int address, string value) {
            DcsDataArea dcsDataArea;
            if (variables.TryGetValue(address, out dcsDataArea)) {
                if (dcsDataArea.sValue == value) {
                    return null;
                }
                dcsDataArea.sValue = value;
                dcsDataArea.UpdateChildren();
                return dcsDataArea;
            }
            else { 
                return null; 
            }
        }
    }
}
