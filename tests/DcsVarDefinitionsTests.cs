/*
 * Checks that definitions loaded from the data folder beside the test binaries land in lookup
 * tables keyed by aircraft and category, and that a failed reload leaves them in place. Also
 * checks that variables decode their values from the shared SimVarCache.DcsState buffer.
 */
using AaoDcsBridge.DcsDefs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;

namespace AaoDcsBridge.Tests
{
    public class DcsVarDefinitionsTests
    {
        private static readonly string dataDir = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data");

        [Fact]
        public void LoadDefinitionsReadsOutputsInputsAndAliases()
        {
            Definitions.Instance.DcsDocPath = dataDir;
            DcsVarDefinitions.LoadDefinitions();

            // The names follow the fallback order: address_identifier, then the mask-shift one,
            // then the control identifier.
            List<DcsVariable> gear = DcsVarDefinitions.varDefs["TestPlane"]["Gear"];
            Assert.Equal(new[] { "GEAR_LEVER_A", "GEAR_LEVER_AMS", "GEAR_LEVER" }, gear.Select(v => v.varname));
            DcsVariable lever = gear[0];
            // The expected numbers are the fixture's values: address 4096 is 0x1000, and mask 768
            // is 0x0300.
            Assert.Equal(new[] { 4096, 768, 8, 2 }, new[] { lever.address, lever.mask, lever.shift, lever.maxValue });
            Assert.False(lever.isString);
            DcsVariable station = Assert.Single(DcsVarDefinitions.varDefs["TestPlane"]["Radio"]);
            Assert.True(station.isString);
            Assert.Equal(6, station.strLen);

            DcsInput input = Assert.Single(DcsVarDefinitions.eventDefs["TestPlane"]["Gear"]);
            Assert.Equal("GEAR_LEVER", input.varname);
            Assert.Equal(2, input.max_value);
            // Radio has an output in varDefs but no key in eventDefs, so a category without inputs
            // is not added there.
            Assert.False(DcsVarDefinitions.eventDefs["TestPlane"].ContainsKey("Radio"));

            Assert.Equal(new[] { "TestPlane", "TestPlaneTrainer" }, DcsVarDefinitions.aircraftAliases["TestPlane"]);
            // Assert.Same proves the lookup returns the stored object, not a copy.
            Assert.Same(lever, DcsVarDefinitions.GetVariable("GEAR_LEVER_A"));
            Assert.Null(DcsVarDefinitions.GetVariable("NO_SUCH_VAR"));
        }

        [Fact]
        public void LoadDefinitionsFromMissingFolderKeepsEarlierDefinitions()
        {
            Definitions.Instance.DcsDocPath = dataDir;
            DcsVarDefinitions.LoadDefinitions();
            Definitions.Instance.DcsDocPath = Path.Combine(dataDir, "missing");
            DcsVarDefinitions.LoadDefinitions();

            Assert.NotNull(DcsVarDefinitions.GetVariable("GEAR_LEVER_A"));
        }

        [Fact]
        public void IntValueMasksAndShiftsTheWordAtItsAddress()
        {
            // The word is read low byte first: 0x12 low and 0x03 high give 0x0312, masking with
            // 0x0300 leaves 0x0300, and shifting right by 8 gives 3. The opposite byte order would
            // give 2.
            SimVarCache.DcsState[0x2000] = 0x12;
            SimVarCache.DcsState[0x2001] = 0x03;

            Assert.Equal(3, new DcsVariable() { address = 0x2000, mask = 0x0300, shift = 8 }.IntValue);
        }

        [Fact]
        public void StringValueStopsAtTheFirstZero()
        {
            // Writes A, B, a zero, C and D at 0x2010; with strLen 5 the result still ends before
            // C.
            Encoding.ASCII.GetBytes("AB\0CD").CopyTo(SimVarCache.DcsState, 0x2010);

            Assert.Equal("AB", new DcsVariable() { address = 0x2010, isString = true, strLen = 5 }.StringValue);
        }
    }
}
