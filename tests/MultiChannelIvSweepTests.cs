/*
 * Exercises the multi-channel IV sweep setup, where several VAR1 rows each get their own sweep
 * range (Range(i), counted among VAR1 rows only) and every row gets a port entry (Port(f, i), in
 * table order). ScriptedSetup builds a four-row table with scripts on the second VAR1 range, and
 * Context binds the names those scripts use, so evaluation, export, XML, summary and label tests
 * share one known state. DataNames opens the data stream to read column names. The tests also
 * cover cloning, presetting, pouring rows into named vectors and the table rules this setup
 * enforces.
 */
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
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

    public class MultiChannelIvSweepTests
    {
        // As the host gets it: VAR1 on SMU1 (V1/I1).
        private static MultiChannelIvSweepTestSetup NewSetup()
        {
            return (MultiChannelIvSweepTestSetup)new MultiChannelIvSweepTestSetupPluginProvider().CreateTestSetupPlugin().TestSetup;
        }

        private static MultiChannelIvSweepChannelDefinition Channels(MultiChannelIvSweepTestSetup setup)
        {
            return (MultiChannelIvSweepChannelDefinition)((IMultiChannelIvSweepTestSetup)setup).ChannelDefinition;
        }

        private static void AddRow(MultiChannelIvSweepTestSetup setup, int n, Role role, Mode mode = Mode.V)
        {
            // Row n uses SMUn with names Vn and In; mode defaults to voltage so only
            // current-forcing rows need to pass it.
            Channels(setup).Add(new ChannelUnitDefinition(SmuDescriptor.Parse("SMU" + n), "V" + n, "I" + n, mode, role));
        }

        // VAR1 on SMU1 and SMU3 (scripted range, unit script "U" on the second), VAR2 on SMU2, CONST on SMU4.
        private static MultiChannelIvSweepTestSetup ScriptedSetup()
        {
            var setup = NewSetup();
            // Table order ends up SMU1 VAR1, SMU3 VAR1 forcing current, SMU2 VAR2, SMU4 CONST, so
            // Range(1) and Port(f, 1) belong to SMU3.
            AddRow(setup, 3, Role.VAR1, Mode.I);
            AddRow(setup, 2, Role.VAR2);
            AddRow(setup, 4, Role.CONST);
            Channels(setup)[1].UnitScript = "U";
            setup.AssignChannelsForMeasurement();
            var f = setup.Function;
            f.Range(1).StartScript = "VS";
            f.Range(1).StopScript = "VS*4";
            // "2" is a script made of a literal and evaluates to 2.0 without any name.
            f.Range(1).ComplianceScript = "2";
            f.Range(0).Stop = new FullScaleQualifiedDouble(3.0);
            f.Timing.HoldTimeScript = "HOLD";
            f.HsAdcAuto.CoeffScript = "3";
            // Only the first port gets the filter, so its survival through export and XML can be
            // told apart.
            Port(f, 0).Filter = Switch.ON;
            return setup;
        }

        private static SmuPortScript Port(MultiChannelIvSweepScriptFunction f, int i)
        {
            return (SmuPortScript)f.Port.Sequence[i];
        }

        private static string[] DataNames(MultiChannelIvSweepTestSetup setup)
        {
            var data = (DatumDescriptorSet)setup.OpenDataStream().Data;
            return Enumerable.Range(0, data.Count).Select(i => data[i].Name).ToArray();
        }

        private static ScriptContext Context()
        {
            var context = new ScriptContext();
            // VS feeds the range scripts, HOLD the hold time, and U the second row's unit script.
            context.Define("VS", 0.5);
            context.Define("HOLD", 0.1);
            context.Define("U", SmuDescriptor.Parse("SMU5"));
            return context;
        }

        [Fact]
        public void ProviderCreatesPresetsAndClones()
        {
            var provider = new MultiChannelIvSweepTestSetupPluginProvider();
            ITestSetupPlugin plugin = provider.CreateTestSetupPlugin();
            Assert.True(provider.CanCreate(plugin));
            Assert.False(provider.CanCreate(null));
            Assert.False(provider.CanCreate(new IvSweepTestSetupPluginProvider().CreateTestSetupPlugin()));
            var setup = (MultiChannelIvSweepTestSetup)plugin.TestSetup;
            // The preset table holds one row.
            Assert.Equal(1, Channels(setup).Count);

            var copy = (MultiChannelIvSweepTestSetup)setup.Clone();
            copy.Function.Range(0).StartScript = "VS";
            AddRow(copy, 3, Role.VAR1);
            copy.AssignChannelsForMeasurement();
            Assert.Null(setup.Function.Range(0).StartScript);
            // Adding a row to the copy and assigning leaves the original with its single port
            // entry.
            Assert.Equal(1, setup.Function.Port.Sequence.Count);

            copy.Preset();
            Assert.Null(copy.Function.Range(0).StartScript);
            // Preset clears scripts but keeps the two-row table, and the first bias entry names
            // SMU2.
            Assert.Equal(2, Channels(copy).Count);
            Assert.Equal("SMU2", ((SmuIvBiasScript)copy.Function.Bias.Sequence[0]).Bias.SmuDscr.Name);
        }

        [Fact]
        public void EvaluateComputesScriptedRangesAndUnits()
        {
            var setup = ScriptedSetup();
            setup.Evaluate(Context());

            var f = setup.Function;
            Assert.Equal(0.5, f.Range(1).Start.Value);
            Assert.Equal(2.0, f.Range(1).Stop.Value);
            // Start VS = 0.5, Stop VS*4 = 2.0 and the literal compliance 2.0.
            Assert.Equal(2.0, f.Range(1).Compliance.Value);
            Assert.Equal("SMU5", f.Range(1).SmuDscr.Name);
            // The second range forces current, following its row's mode.
            Assert.Equal(SmuIvSweepRangeSetup.SetupSwitch.I, f.Sweep.Primary.Sequence[1].Effective);
            Assert.Equal("SMU5", Port(f, 1).SmuDscr.Name);
            // The port takes the evaluated unit SMU5 and still keeps its script text "U".
            Assert.Equal("U", Port(f, 1).SmuDscrScript);
            Assert.Equal(0.1, f.Timing.HoldTime.Value);
            Assert.Equal(3.0, f.HsAdcAuto.Coeff.Value);
        }

        [Fact]
        public void ExportImportRoundTripsAndDamagedPackageFails()
        {
            var source = ScriptedSetup();
            // The index symbol is set through the channel definition rather than through the
            // setup.
            source.ChannelDefinition.OptDataSymDef.IndexDataSymbol = "IDX";
            Package package;
            source.Export(out package);

            var target = NewSetup();
            target.Import(package);

            var f = target.Function;
            // A scripted row shows its script text, "U", in place of a unit name.
            Assert.Equal(new[] { "SMU1", "U", "SMU2", "SMU4" }, Enumerable.Range(0, 4).Select(i => Channels(target)[i].UnitIO));
            Assert.Equal(2, f.Sweep.Primary.Sequence.Count);
            Assert.Equal(3.0, f.Range(0).Stop.Value);
            Assert.Equal("VS*4", f.Range(1).StopScript);
            Assert.Equal("HOLD", f.Timing.HoldTimeScript);
            Assert.Equal("3", f.HsAdcAuto.CoeffScript);
            // Each port carries either its unit script or, without one, its unit's name.
            Assert.Equal(new[] { "SMU1", "U", "SMU2", "SMU4" }, Enumerable.Range(0, 4).Select(i => Port(f, i).SmuDscrScript ?? Port(f, i).SmuDscr.Name));
            Assert.Equal("ON", Port(f, 0).Filter.Name);
            // The single bias entry belongs to the CONST row on SMU4.
            Assert.Equal("SMU4", ((SmuIvBiasScript)f.Bias.Sequence[0]).Bias.SmuDscr.Name);
            Assert.Equal("IDX", f.Sweep.IndexName);

            var damaged = new Package("damaged");
            damaged.CreateTestParameterPack().AddParameter("Channel.Function", 0, "VAR1");
            Assert.Throws<PackageImportFailureException>(() => NewSetup().Import(damaged));
            var foreign = new Package("foreign");
            // A package holding only one VAR1' row, packed at index 0, is also refused.
            new ChannelUnitDefinition(SmuDescriptor.Parse("SMU1"), "V1", "I1", Mode.V, Role.VAR1P).Pack(foreign.CreateTestParameterPack(), 0);
            Assert.Throws<PackageImportFailureException>(() => NewSetup().Import(foreign));
        }

        [Fact]
        public void XmlSaveAndLoadKeepsValuesAndScripts()
        {
            var setup = ScriptedSetup();
            setup.ChannelDefinition.OptDataSymDef.TimeStampSymbol = "T";
            setup.Save();
            var serializer = new XmlSerializer(typeof(MultiChannelIvSweepTestSetup));
            var text = new StringWriter();
            serializer.Serialize(text, setup);
            // The scripted sequences are written under ScriptSequenceIO elements.
            Assert.Contains("ScriptSequenceIO", text.ToString());

            var loaded = (MultiChannelIvSweepTestSetup)serializer.Deserialize(new StringReader(text.ToString()));

            var f = loaded.Function;
            // Row 3 is the CONST row, so after assigning again its new voltage name reaches the
            // bias entry.
            f.ChannelsIO[3].VName = "Vc";
            loaded.AssignChannelsForMeasurement();
            Assert.Equal("Vc", ((SmuIvBiasScript)f.Bias.Sequence[0]).Bias.DatumName);
            Assert.Equal("T", f.Monitor.TimeStampName);
            Assert.Equal(4, Channels(loaded).Count);
            Assert.Equal("U", Channels(loaded)[1].UnitIO);
            Assert.Equal(3.0, f.Range(0).Stop.Value);
            Assert.Equal("VS*4", f.Range(1).StopScript);
            Assert.Equal(SmuIvSweepRangeSetup.SetupSwitch.I, f.Sweep.Primary.Sequence[1].Effective);
            Assert.Equal("ON", Port(f, 0).Filter.Name);
            Assert.Equal("U", Port(f, 1).SmuDscrScript);
            // The loaded scripts still evaluate: VS*4 with VS = 0.5 gives 2.0.
            loaded.Evaluate(Context());
            Assert.Equal(2.0, f.Range(1).Stop.Value);
        }

        [Fact]
        public void SummaryListsEachVar1TheVar2AndConstants()
        {
            var setup = ScriptedSetup();
            setup.Evaluate(Context());

            var lines = setup.GetSummary();

            // Each VAR1 row gets its own [VAR1] line, before the VAR2 and constants lines.
            Assert.Equal(new[] { "[VAR1]", "[VAR1]", "[VAR2]", "[CONSTANTS]" }, lines.Select(l => l.Split(' ')[0]));
            // The second VAR1 line shows the evaluated unit SMU5 and, as that row forces current,
            // the name I3.
            Assert.StartsWith("[VAR1] Unit=SMU5, Name=I3", lines[1]);
            Assert.Contains("Unit=SMU4", lines[3]);

            Channels(setup)[2].Function = Role.CONST;
            setup.AssignChannelsForMeasurement();
            // With no VAR2 row left after assigning, the summary has no [VAR2] line.
            Assert.DoesNotContain(setup.GetSummary(), l => l.StartsWith("[VAR2]"));
        }

        [Fact]
        public void PouredDataBecomesNamedVectorsAndSetupInfoGivesVar2()
        {
            var setup = NewSetup();
            AddRow(setup, 2, Role.VAR2);
            setup.AssignChannelsForMeasurement();
            setup.Function.Sweep.Primary.StepCount = new FullScaleQualifiedDouble(2);
            Assert.Equal(new[] { "V1", "V2", "I1", "I2" }, DataNames(setup));

            var samples = Enumerable.Range(0, 6).Select(k => new IQualifiedDouble[] { new FullScaleQualifiedDouble(k), new FullScaleQualifiedDouble(10 + k) }).ToArray();
            // Six rows of V1 = k and V2 = 10 + k are poured with no mask, forming three records of
            // two rows each.
            setup.PourData(new TestDataChunk(new DatumDescriptorSet(new DatumDescriptor("V1"), new DatumDescriptor("V2")), samples), null);

            Assert.Equal(1, setup.NamedVectors["V1"].Values.Count);
            // V1 is kept once, from the first record, so position 1 is row 1.
            Assert.Equal(1.0, setup.NamedVectors["V1"].Values[0][1].Value);
            // V2 gets one vector per record, starting at rows 0, 2 and 4.
            Assert.Equal(new[] { 10.0, 12.0, 14.0 }, Enumerable.Range(0, 3).Select(i => setup.NamedVectors["V2"].Values[i][0].Value));
            var info = new SetupInfo();
            setup.GetSetupInfo(ref info);
            Assert.Equal("V2", info.Var2Name);
            Assert.Equal(new[] { 0.0, 0.5, 1.0 }, info.Var2Values);
        }

        [Fact]
        public void ResourceLabelsPoolEveryChannel()
        {
            var labels = ScriptedSetup().CreateResourceLabels();

            // Four rows with three labels each (unit, voltage name, current name) make 12.
            Assert.Equal(12, labels.Count);
            Assert.True(labels.Contains("SMU4") && labels.Contains("I3") && labels.Contains("V2"));
        }

        [Fact]
        public void OptionalNamesReachSweepAndMonitor()
        {
            var setup = NewSetup();
            var names = setup.ChannelDefinition.OptDataSymDef;
            names.IndexDataSymbol = "IDX";
            names.TimeStampSymbol = "TS";

            var copy = (MultiChannelIvSweepTestSetup)setup.Clone();
            // The clone carries both names into its sweep and monitor.
            Assert.Equal("IDX", copy.Function.Sweep.IndexName);
            Assert.Equal("TS", copy.Function.Monitor.TimeStampName);
            // The index symbol becomes a data column.
            Assert.Contains("IDX", DataNames(setup));
            // A name that is not a valid datum name is refused as soon as it is set.
            Assert.Throws<InvalidDatumNameException>(() => names.IndexDataSymbol = "1x");
        }

        [Fact]
        public void ChannelTableRules()
        {
            var setup = NewSetup();
            AddRow(setup, 2, Role.VAR1P);
            // A VAR1' row is not allowed in this setup's table.
            Assert.Throws<ChannelDefinitionException>(() => setup.AssignChannelsForMeasurement());

            setup = NewSetup();
            AddRow(setup, 2, Role.VAR2);
            AddRow(setup, 3, Role.VAR2);
            // Only one VAR2 row is allowed.
            Assert.Throws<ChannelDefinitionException>(() => setup.AssignChannelsForMeasurement());
        }
    }
}
