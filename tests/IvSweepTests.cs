/*
 * Exercises the single-channel IV sweep setup through its public surface: creation by the plugin
 * provider, cloning and presetting, script evaluation, export and import through a transport
 * package, XML round trips, summary text, turning poured rows into named vectors, resource labels,
 * optional data symbol names and channel table checks. NewSetup, Channels and AddRow start each
 * test from the provider's preset and grow its channel table. Tests that then read Function call
 * AssignChannelsForMeasurement first, so the function reflects the table. Script strings only
 * become values when Evaluate runs against a ScriptContext whose names they use.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;
using Package = Agilent.B1500.Transport.PrimitiveTestSetup;

namespace LormeTix.Tests
{
    using Mode = ChannelUnitDefinition.ChannelMode;
    using Role = ChannelUnitDefinition.ChannelFunction;

    public class IvSweepTests
    {
        // As the host gets it: VAR1 on SMU1 (V1/I1).
        private static IvSweepTestSetup NewSetup()
        {
            return (IvSweepTestSetup)new IvSweepTestSetupPluginProvider().CreateTestSetupPlugin().TestSetup;
        }

        /// <summary>
        /// Reaches the channel table through the IIvSweepTestSetup interface and casts it to the
        /// concrete definition so rows can be added and indexed.
        /// </summary>
        private static IvSweepChannelDefinition Channels(IvSweepTestSetup setup)
        {
            return (IvSweepChannelDefinition)((IIvSweepTestSetup)setup).ChannelDefinition;
        }

        /// <summary>
        /// Row n uses unit SMUn with data names Vn and In and always forces voltage, so n = 2 gives
        /// SMU2, V2, I2 in the chosen role.
        /// </summary>
        private static void AddRow(IvSweepTestSetup setup, int n, Role role)
        {
            Channels(setup).Add(new ChannelUnitDefinition(SmuDescriptor.Parse("SMU" + n), "V" + n, "I" + n, Mode.V, role));
        }

        [Fact]
        public void ProviderCreatesPresetsAndClones()
        {
            var provider = new IvSweepTestSetupPluginProvider();
            ITestSetupPlugin plugin = provider.CreateTestSetupPlugin();
            Assert.True(plugin.TestSetup is IvSweepTestSetup);
            // CanCreate accepts only a plugin of its own kind: null and a list sweep plugin are
            // both refused.
            Assert.True(provider.CanCreate(plugin));
            Assert.False(provider.CanCreate(null));
            Assert.False(provider.CanCreate(new IvListSweepTestSetupPluginProvider().CreateTestSetupPlugin()));

            var setup = (IvSweepTestSetup)plugin.TestSetup;
            // The clone is independent: setting the copy's start script leaves the original's
            // script null.
            var copy = (IvSweepTestSetup)setup.Clone();
            copy.Function.PrimarySweep.StartScript = "vs";
            Assert.Null(setup.Function.PrimarySweep.StartScript);

            setup.Function.PrimarySweep.StartScript = "vs";
            // Preset drops the start script and leaves the first bias entry on SMU2.
            setup.Preset();
            Assert.Null(setup.Function.PrimarySweep.StartScript);
            Assert.Equal("SMU2", ((SmuIvBiasScript)setup.Function.Bias.Sequence[0]).Bias.SmuDscr.Name);
        }

        [Fact]
        public void EvaluateComputesScriptedValues()
        {
            var setup = NewSetup();
            var f = setup.Function;
            f.PrimarySweep.StartScript = "VS";
            f.PrimarySweep.StopScript = "VS*4";
            f.PrimarySweep.StepWidthScript = "STEP";
            f.PrimarySweep.ComplianceScript = "HOLD / 10";
            f.Timing.HoldTimeScript = "HOLD";
            f.HrAdc.ModeScript = "MODE";
            f.HrAdc.IntegTime.CoeffScript = "NPLC";
            Channels(setup)[0].UnitScript = "U";
            var context = new ScriptContext();
            // Each name is bound to a number, a string or a unit descriptor, and the scripts above
            // refer to them by name.
            foreach (var d in new (string, object)[] { ("VS", 0.5), ("STEP", 0.25), ("HOLD", 0.1), ("MODE", "PLC"), ("NPLC", 5.0), ("U", SmuDescriptor.Parse("SMU3")) })
                context.Define(d.Item1, d.Item2);

            setup.Evaluate(context);

            // Start 0.5 and Stop VS*4 = 2.0 with step 0.25 give (2.0 - 0.5) / 0.25 + 1 = 7
            // samples.
            Assert.Equal(0.5, f.PrimarySweep.Start.Value);
            Assert.Equal(2.0, f.PrimarySweep.Stop.Value);
            Assert.Equal(7, f.PrimarySweep.SampleCount);
            // HOLD / 10 = 0.01 is compared to 12 digits, as the division is not exact in binary.
            Assert.Equal(0.01, f.PrimarySweep.Compliance.Value, 12);
            Assert.Equal(0.1, f.Timing.HoldTime.Value);
            // Mode "PLC" puts the coefficient script set on IntegTime onto the PLC integration
            // time, which evaluates to 5.0.
            Assert.Equal("PLC", f.HrAdc.Mode.Name);
            Assert.Equal(5.0, f.HrAdc.Plc.Coeff.Value);
            // The row's unit script "U" yields SMU3, which replaces SMU1 on the primary sweep.
            Assert.Equal("SMU3", f.PrimarySweep.SmuDscr.Name);

            f.PrimarySweep.StartScript = "MODE";
            // A script whose name holds a string, in a numeric field, makes Evaluate throw.
            Assert.Throws<NonNumericScriptException>(() => setup.Evaluate(context));
        }

        [Fact]
        public void ExportImportKeepsValuesAndScripts()
        {
            var setup = NewSetup();
            // The table becomes VAR1 on SMU1, CONST on SMU2, VAR2 on SMU3, VAR1' on SMU4, plus a
            // CONST row on a virtual unit.
            AddRow(setup, 2, Role.CONST);
            AddRow(setup, 3, Role.VAR2);
            AddRow(setup, 4, Role.VAR1P);
            Channels(setup).Add(new ChannelUnitDefinition(SmuDescriptor.CreateVirtual(), "V9", "I9", Mode.V, Role.CONST));
            setup.AssignChannelsForMeasurement();
            var f = setup.Function;
            f.PrimarySweep.StartScript = "VS";
            f.PrimarySweep.Synchronous.OffsetScript = "OFS";
            f.Sweep.Secondary.Sweep.Stop = new FullScaleQualifiedDouble(2.0);
            ((SmuIvBiasScript)f.Bias.Sequence[0]).Bias.Source = new FullScaleQualifiedDouble(1.5);
            f.Timing.DelayTimeScript = "D";
            f.HsAdcManual.CoeffScript = "N";

            Package package;
            // Export fills a package that a fresh preset setup imports; the asserts below check
            // that both values and script strings come back.
            setup.Export(out package);
            var back = NewSetup();
            back.Import(package);

            var g = back.Function;
            Assert.Equal(5, Channels(back).Count);
            // The virtual row returns with no unit script.
            Assert.Null(Channels(back)[4].UnitScript);
            Assert.Equal("VS", g.PrimarySweep.StartScript);
            // With a VAR1' row in the table, the imported synchronous sweep is enabled and keeps
            // its offset script.
            Assert.True(g.PrimarySweep.Synchronous.Enabled);
            Assert.Equal("OFS", g.PrimarySweep.Synchronous.OffsetScript);
            Assert.Equal(2.0, g.Sweep.Secondary.Sweep.Stop.Value);
            var bias = (SmuIvBiasScript)g.Bias.Sequence[0];
            // The first bias entry belongs to SMU2, the first CONST row, and keeps its 1.5 source.
            Assert.Equal("SMU2", bias.Bias.SmuDscr.Name);
            Assert.Equal(1.5, bias.Bias.Source.Value);
            Assert.Equal("D", g.Timing.DelayTimeScript);
            Assert.Equal("N", g.HsAdcManual.CoeffScript);

            var damaged = new Package("Broken");
            // A package with a single channel function parameter cannot be imported; the failure
            // carries the package name, and an empty package fails the same way.
            damaged.CreateTestParameterPack().AddParameter("Channel.Function", 0, "VAR1");
            var e = Assert.Throws<PackageImportFailureException>(() => NewSetup().Import(damaged));
            Assert.Equal("Broken", e.PackageName);
            Assert.Throws<PackageImportFailureException>(() => NewSetup().Import(new Package("Empty")));
        }

        [Fact]
        public void XmlKeepsValuesAndScripts()
        {
            var setup = NewSetup();
            AddRow(setup, 2, Role.CONST);
            setup.AssignChannelsForMeasurement();
            var f = setup.Function;
            f.PrimarySweep.StartScript = "VS";
            f.PrimarySweep.Stop = new FullScaleQualifiedDouble(3.0);
            f.Timing.HoldTimeScript = "H";
            f.HrAdc.ModeScript = "M";
            f.HsAdcPlc.CoeffScript = "P";
            ((SmuIvBiasScript)f.Bias.Sequence[0]).Bias.Source = new FullScaleQualifiedDouble(1.5);
            setup.OptDataSymDefIO.IndexDataSymbol = "Idx";

            // The setup is saved, then written to and read back from XML text in memory.
            setup.Save();
            var serializer = new XmlSerializer(typeof(IvSweepTestSetup));
            var writer = new StringWriter();
            serializer.Serialize(writer, setup);
            var back = (IvSweepTestSetup)serializer.Deserialize(new StringReader(writer.ToString()));

            var g = back.Function;
            // The loaded function's table is the one assigned and labelled.
            g.ChannelsIO[1].VName = "Vc";
            // Assigning again carries the renamed row into the bias entry's datum name and into
            // the resource labels.
            back.AssignChannelsForMeasurement();
            Assert.Equal("Vc", ((SmuIvBiasScript)g.Bias.Sequence[0]).Bias.DatumName);
            Assert.Contains("Vc", back.CreateResourceLabels().ToArray());
            Assert.Equal("VS", g.PrimarySweep.StartScript);
            Assert.Equal(3.0, g.PrimarySweep.Stop.Value);
            Assert.Equal("H", g.Timing.HoldTimeScript);
            Assert.Equal("M", g.HrAdc.ModeScript);
            Assert.Equal("P", g.HsAdcPlc.CoeffScript);
            Assert.Equal(1.5, ((SmuIvBiasScript)g.Bias.Sequence[0]).Bias.Source.Value);
            Assert.Equal(2, Channels(back).Count);
            // The index symbol set through OptDataSymDefIO survives the round trip and reaches the
            // sweep's IndexName.
            Assert.Equal("Idx", g.Sweep.IndexName);
        }

        [Fact]
        public void SummaryShowsSweepsAndConstants()
        {
            var setup = NewSetup();
            AddRow(setup, 2, Role.VAR1P);
            AddRow(setup, 3, Role.VAR2);
            AddRow(setup, 4, Role.CONST);
            setup.AssignChannelsForMeasurement();
            var constant = (SmuIvBiasScript)setup.Function.Bias.Sequence[0];
            constant.Bias.Source = new FullScaleQualifiedDouble(0.5);
            constant.Bias.Compliance = new FullScaleQualifiedDouble(0.005);

            // The table holds one row per role, so the summary has exactly four lines.
            string[] lines = setup.GetSummary().ToArray();

            Assert.Equal(4, lines.Length);
            Assert.StartsWith("[VAR1] Unit=SMU1, Name=V1, Direction=SINGLE", lines[0]);
            Assert.StartsWith("[VAR1'] Unit=SMU2, Name=V2", lines[1]);
            Assert.StartsWith("[VAR2] Unit=SMU3, Name=V3", lines[2]);
            // Source 0.5 prints as 500mV and compliance 0.005 as 5mA, a current, since the row
            // forces voltage.
            Assert.Equal("[CONSTANTS] Unit=SMU4, Name=V4, Source Mode=V, Source=500mV, Compliance=5mA", lines[3]);
        }

        [Fact]
        public void PouredDataBecomesNamedVectors()
        {
            var setup = NewSetup();
            AddRow(setup, 2, Role.VAR2);
            // With this step width each VAR1 sweep has three points, the record length asserted
            // below.
            setup.Function.PrimarySweep.StepWidth = new FullScaleQualifiedDouble(0.5);
            setup.AssignChannelsForMeasurement();
            // A descending VAR2: 1 to 0 in steps of 0.5.
            setup.Function.Sweep.Secondary.Sweep.Start = new FullScaleQualifiedDouble(1.0);
            setup.Function.Sweep.Secondary.Sweep.Stop = new FullScaleQualifiedDouble(0.0);
            var stream = setup.OpenDataStream();
            Assert.Equal(3, stream.RecordLength);
            var data = (DatumDescriptorSet)stream.Data;
            // Columns list every voltage name and then every current name, in table order.
            Assert.Equal(new[] { "V1", "V2", "I1", "I2" }, Enumerable.Range(0, data.Count).Select(i => data[i].Name));

            // 8 of 9 rows: 3 points (V1) x 3 steps (V2); I2 is masked.
            var rows = Enumerable.Range(0, 8).Select(r => new IQualifiedDouble[] {
                new FullScaleQualifiedDouble(r % 3 * 0.5), new FullScaleQualifiedDouble(r / 3 * 0.5),
                new FullScaleQualifiedDouble(r), new FullScaleQualifiedDouble(-r) }).ToArray();
            // Row r carries V1 = r % 3 * 0.5, V2 = r / 3 * 0.5, I1 = r and I2 = -r; the second
            // argument masks I2.
            setup.PourData(new TestDataChunk(data, rows), new DatumDescriptorSet(new DatumDescriptor("I2")));

            // V1 is kept once, from the first record: rows 0 to 2.
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, setup.NamedVectors["V1"].Values[0].Select(q => q.Value));
            // V2 gets one vector per record; the first value of record j is j * 0.5.
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, Enumerable.Range(0, 3).Select(j => setup.NamedVectors["V2"].Values[j][0].Value));
            // Record 2 position 1 is row 7, so I1 is 7; position 2 would be row 8, which was never
            // poured, so it reads NaN.
            Assert.Equal(7.0, setup.NamedVectors["I1"].Values[2][1].Value);
            Assert.True(double.IsNaN(setup.NamedVectors["I1"].Values[2][2].Value));
            Assert.False(setup.NamedVectors.ContainsKey("I2"));

            var info = new SetupInfo();
            setup.GetSetupInfo(ref info);
            Assert.Equal("V2", info.Var2Name);
            // The VAR2 values come from the setup's descending start and stop, 1 to 0, not from
            // the ascending poured V2 data.
            Assert.Equal(new[] { 1.0, 0.5, 0.0 }, info.Var2Values);
        }

        [Fact]
        public void ResourceLabelsPoolEveryChannel()
        {
            var setup = NewSetup();
            AddRow(setup, 2, Role.CONST);

            // Labels list unit, voltage name and current name for each row in table order, without
            // an assignment step.
            Assert.Equal(new[] { "SMU1", "V1", "I1", "SMU2", "V2", "I2" }, setup.CreateResourceLabels().ToArray());
        }

        [Fact]
        public void OptionalNamesReachSweepMonitorAndPackage()
        {
            var setup = NewSetup();
            var names = (OptionalDataSymbolDefinition)((IIvSweepTestSetup)setup).OptionalDataSymbolDefinition;
            names.IndexDataSymbol = " Idx ";
            names.TimeStampSymbol = "Ts";

            // The padded " Idx " is trimmed before it reaches the sweep.
            Assert.Equal("Idx", setup.Function.Sweep.IndexName);
            Assert.Equal("Ts", setup.Function.Monitor.TimeStampName);
            Package package;
            setup.Export(out package);
            var back = NewSetup();
            back.Import(package);
            Assert.Equal("Idx", back.Function.Sweep.IndexName);
            Assert.Equal("Ts", back.Function.Monitor.TimeStampName);

            // Index and time stamp share a column name, then the index takes a row's name:
            // a save still passes, an evaluation refuses both.
            var context = new ScriptContext();
            names.IndexDataSymbol = "Ts";
            setup.Save();
            Assert.Throws<DuplicateChannelDataNameException>(() => setup.Evaluate(context));
            names.IndexDataSymbol = "V1";
            // The index symbol is also refused when it matches a row's voltage name, V1.
            Assert.Throws<DuplicateChannelDataNameException>(() => setup.Evaluate(context));
        }

        [Fact]
        public void IncompleteTableFailsOnExportButNotOnSave()
        {
            var setup = NewSetup();
            // The only row becomes CONST, so the table has no VAR1 row.
            Channels(setup)[0].Function = Role.CONST;

            setup.Save();
            Package package;
            // Save accepts the incomplete table; Export checks it and throws.
            Assert.Throws<ChannelDefinitionException>(() => setup.Export(out package));

            // A unit script evaluating to a unit already in the table is a duplicate.
            var twice = NewSetup();
            AddRow(twice, 2, Role.CONST);
            Channels(twice)[1].UnitScript = "u";
            var context = new ScriptContext();
            context.Define("u", SmuDescriptor.Parse("SMU1"));
            Assert.Throws<ChannelDefinitionException>(() => twice.Evaluate(context));

            // VAR1' follows VAR1, so it must force the same quantity.
            var follower = NewSetup();
            Channels(follower).Add(new ChannelUnitDefinition(SmuDescriptor.Parse("SMU3"), "V3", "I3", Mode.I, Role.VAR1P));
            // The mismatch is caught when the channels are assigned, with no evaluation needed.
            Assert.Throws<ChannelDefinitionException>(() => follower.AssignChannelsForMeasurement());
        }
    }
}
