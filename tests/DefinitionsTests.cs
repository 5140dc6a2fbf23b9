/*
 * Saves settings and one aircraft configuration through the shared Definitions instance, changes
 * them in memory, and checks that reading the files restores them. Also checks that logged text
 * reaches the log file in the program's folder.
 */
using AaoDcsBridge.DcsDefs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

// The program's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AaoDcsBridge.Tests
{
    public class DefinitionsTests
    {
        [Fact]
        public void ReadXmlBringsBackWhatWriteXmlSaved()
        {
            Definitions defs = Definitions.Instance;
            DcsVariable variable = new DcsVariable() { varname = "RADIO_NAME_A", description = "station", address = 4100, mask = 1, shift = 2, maxValue = 3, isString = true, strLen = 6 };
            defs.DcsSendPort = 7001;
            defs.DcsDocPath = "json";
            defs.configDb.configs.Clear();
            defs.configDb.configs.Add(new AircraftConfiguration() { guid = Guid.NewGuid(), aircraftName = "TestPlane", readVariables = new List<DcsVariable>() { variable } });
            defs.WriteXML();

            // Changing the values before reading shows that the asserted values come from the
            // files and not from memory.
            defs.DcsSendPort = 1;
            defs.DcsDocPath = null;
            defs.configDb.configs.Clear();
            defs.ReadXML();

            Assert.Equal(7001, defs.DcsSendPort);
            Assert.Equal("json", defs.DcsDocPath);
            AircraftConfiguration config = Assert.Single(defs.configDb.configs);
            Assert.Equal("TestPlane", config.aircraftName);
            // Comparing JSON forms checks every serialized field of the variable in one assertion.
            Assert.Equal(JsonConvert.SerializeObject(variable), JsonConvert.SerializeObject(Assert.Single(config.readVariables)));
        }

        [Fact]
        public void LogItAppendsTheLineToTheLogFile()
        {
            // The GUID makes the line unique, so text from earlier runs cannot satisfy the
            // assertion.
            string line = "line " + Guid.NewGuid();
            Definitions.Instance.logIt(line);

            Assert.Contains(line, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AaoDcsBridge.log")));
        }
    }
}
