/*
 * Plain data shapes: a database holds a list of aircraft configurations, and each configuration
 * has a GUID, an aircraft name and the variables to read.
 */
using System;
using System.Collections.Generic;

namespace AaoDcsBridge.DcsDefs
{
    public class ConfigurationDatabase
    {
        public List<AircraftConfiguration> configs { get; set; }
    }

    public class AircraftConfiguration
    {
        public Guid guid { get; set; }
        public string aircraftName { get; set; }
        public List<DcsVariable> readVariables { get; set; }
    }
}
