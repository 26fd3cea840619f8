/*
 * Exercises the list-sweep test setup through its public surface. NewSetup gets a preset setup
 * from the plug-in provider, ScriptedSetup adds three SMU rows and mixes literal values with
 * scripts, and Context defines the names those scripts use. The tests check cloning and
 * presetting, script evaluation, export/import and XML round trips, pouring measured data into
 * named vectors, resource labels, optional data names, channel table rules and evaluation errors.
 * Each helper call builds new objects, so the tests share no state.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Xunit;
using Mode = Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix.ChannelUnitDefinition.ChannelMode;
using Package = Agilent.B1500.Transport.PrimitiveTestSetup;
using Role = Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix.ChannelUnitDefinition.ChannelFunction;

namespace LormeTix.Tests
{
    public class IvListSweepTests
    {
        // Through the plug-in provider (VAR1 on SMU1, V1/I1).
        private static IvListSweepTestSetup NewSetup()
        {
            // A new provider is created on every call, so each test starts from its own preset
            // setup.
            return (IvListSweepTestSetup)new IvListSweepTestSetupPluginProvider().CreateTestSetupPlugin().TestSetup;
        }

        private static IvListSweepChannelDefinition Channels(IvListSweepTestSetup setup)
        {
            // The channel table is read through the interface and then cast to the concrete type,
            // which gives access to Add, the indexer and Count.
            return (IvListSweepChannelDefinition)((IIvListSweepTestSetup)setup).ChannelDefinition;
        }

        private static void AddRow(IvListSweepTestSetup setup, string unit, string v, string i, Role role)
        {
            // Every row added by these tests is in voltage mode, and its unit name goes through
            // SmuDescriptor.Parse.
            Channels(setup).Add(new ChannelUnitDefinition(SmuDescriptor.Parse(unit), v, i, Mode.V, role));
        }

        // VAR1 on SMU1 and SMU3, VAR2 on SMU2, CONST on SMU4; scripts on the lists, sweep control and timing.
        private static IvListSweepTestSetup ScriptedSetup()
        {
            IvListSweepTestSetup setup = NewSetup();
            AddRow(setup, "SMU3", "V3", "I3", Role.VAR1);
            AddRow(setup, "SMU2", "V2", "I2", Role.VAR2);
            AddRow(setup, "SMU4", "V4", "I4", Role.CONST);
            // Channels are assigned first because the next lines index Sequence[0] and
            // Sequence[1], one list for each VAR1 row (SMU1 and SMU3).
            setup.AssignChannelsForMeasurement();
            var f = setup.Function;
            // List 0 gets literal values and list 1 gets the script "s2", so evaluation, export
            // and serialization must handle both kinds.
            f.Primary.Sequence[0].Sweep.Sources = new double[] { 0, 1, 2 };
            ((SmuIvListSweepScript)f.Primary.Sequence[1]).SourcesScript = "s2";
            f.Primary.StopConditionScript = "sc";
            f.Primary.BiasRetentionScript = "br";
            // With h = 0.01 from Context, this expression evaluates to 0.02, as checked in
            // EvaluateComputesScriptedValues.
            f.Timing.HoldTimeScript = "h * 2";
            // The delay is a one-row literal table here; EvaluateComputesScriptedValues swaps it
            // for the script "d".
            f.Timing.DelayTime = new QualifiedDoubleTable(new double[] { 0.001, 0.002 }, new QualifiedDouble());
            f.HsAdcAuto.CoeffScript = "n";
            // The VAR2 list has a single row of two points, {10, 20}, which GetSetupInfo reports
            // as Var2Values.
            f.Sweep.Secondary.Sweep.Sources = new double[][] { new double[] { 10, 20 } };
            return setup;
        }

        private static ScriptContext Context()
        {
            ScriptContext context = new ScriptContext();
            // This gives list 1 four values against list 0's three, and after evaluation the
            // primary sweep is expected to have length 4.
            context.Define("s2", new double[] { 5, 6, 7, 8 });
            // Stop condition and bias retention are strings that evaluation checks against fixed
            // options; "NEVER" and "MAYBE" are expected to throw.
            context.Define("sc", "COMPLIANCE");
            context.Define("br", "ON");
            context.Define("h", 0.01);
            // Define stores a double[] as a one-row vector collection, and EvaluateAsNumericVector
            // needs that form; the scalar "h" fails the same lookup in EvaluateErrorPaths.
            context.Define("d", new double[] { 0.1, 0.2 });
            context.Define("n", 4.0);
            return context;
        }

        /// <summary>
        /// Its TestSetup is a plain object rather than a list-sweep setup, so CanCreate must reject
        /// this plug-in.
        /// </summary>
        private sealed class OtherPlugin : ITestSetupPlugin { public object TestSetup { get { return new object(); } } }

        [Fact]
        public void ProviderCreatesPresetsAndClones()
        {
            var provider = new IvListSweepTestSetupPluginProvider();
            ITestSetupPlugin plugin = provider.CreateTestSetupPlugin();
            Assert.True(provider.CanCreate(plugin));
            Assert.False(provider.CanCreate(null));
            Assert.False(provider.CanCreate(new OtherPlugin()));
            IvListSweepTestSetup setup = (IvListSweepTestSetup)plugin.TestSetup;
            Assert.Equal(1, Channels(setup).Count);

            // The clone must be deep: changing the copy's list script and its row name leaves the
            // original's null script and "V1" unchanged.
            IvListSweepTestSetup copy = (IvListSweepTestSetup)setup.Clone();
            ((SmuIvListSweepScript)copy.Function.Primary.Sequence[0]).SourcesScript = "s";
            Channels(copy)[0].VName = "Vx";
            Assert.Null(((SmuIvListSweepScript)setup.Function.Primary.Sequence[0]).SourcesScript);
            Assert.Equal("V1", Channels(setup)[0].VName);

            setup.Function.Primary.StopConditionScript = "sc";
            setup.Function.Timing.HoldTimeScript = "h";
            // Preset is expected to clear the scripts, empty the primary sequence and leave two
            // rows, the second of them CONST.
            setup.Preset();
            Assert.Null(setup.Function.Primary.StopConditionScript);
            Assert.Null(setup.Function.Timing.HoldTimeScript);
            Assert.Equal(0, setup.Function.Primary.Sequence.Count);
            Assert.Equal(2, Channels(setup).Count);
            Assert.Equal(Role.CONST, Channels(setup)[1].Function);
        }

        [Fact]
        public void EvaluateComputesScriptedValues()
        {
            IvListSweepTestSetup setup = ScriptedSetup();
            setup.Function.Timing.DelayTimeScript = "d";
            ScriptContext context = Context();
            setup.Evaluate(context);

            var f = setup.Function;
            Assert.Equal(new double[] { 5, 6, 7, 8 }, f.Primary.Sequence[1].Sweep.Sources);
            // The datum name of list 1 comes from the V name of its row, SMU3, the second VAR1
            // row.
            Assert.Equal("V3", f.Primary.Sequence[1].Sweep.DatumName);
            Assert.Equal(4, f.Sweep.Primary.Count);
            Assert.Equal("COMPLIANCE", f.Primary.StopCondition.Name);
            Assert.Equal("ON", f.Primary.BiasRetention.Name);
            Assert.Equal(0.02, f.Timing.HoldTime.Value, 12);
            Assert.Equal(new double[] { 0.1, 0.2 }, f.Timing.DelayTime[0]);
            Assert.Equal(4.0, f.HsAdcAuto.Coeff.Value);
            // The secondary list becomes enabled because the table has a VAR2 row (SMU2).
            Assert.True(f.Sweep.Secondary.Sweep.Enabled);

            // Define overwrites the existing entry, so re-evaluating the same setup sees the new
            // value and rejects it.
            context.Define("sc", "NEVER");
            Assert.Throws<SmuSweepStopConditionOutOfOptionsException>(() => setup.Evaluate(context));
        }

        [Fact]
        public void ExportThenImportGivesBackValuesAndScripts()
        {
            IvListSweepTestSetup setup = ScriptedSetup();
            // The first row's unit is turned into a script before export, which forces the import
            // to match lists by row order.
            Channels(setup)[0].UnitScript = "u1";
            Package package;
            setup.Export(out package);

            // The first list's unit is a script, so the lists are known by their rows' order.
            IvListSweepTestSetup back = NewSetup();
            back.Import(package);
            var f = back.Function;
            // The four rows are the preset SMU1 row plus the three added by ScriptedSetup.
            Assert.Equal(4, Channels(back).Count);
            Assert.Equal(new double[] { 0, 1, 2 }, f.Primary.Sequence[0].Sweep.Sources);
            Assert.Equal("s2", ((SmuIvListSweepScript)f.Primary.Sequence[1]).SourcesScript);
            Assert.Equal("V3", f.Primary.Sequence[1].Sweep.DatumName);
            Assert.Equal("sc", f.Primary.StopConditionScript);
            Assert.Equal("h * 2", f.Timing.HoldTimeScript);
            // Only the literal delay table is set in ScriptedSetup, so it comes back as values,
            // while the other fields come back as scripts.
            Assert.Equal(new double[] { 0.001, 0.002 }, f.Timing.DelayTime[0]);
            Assert.Equal("n", f.HsAdcAuto.CoeffScript);
            Assert.Equal(new double[] { 10, 20 }, f.Sweep.Secondary.Sweep.Sources[0]);
            // The first bias entry belongs to SMU4, the only CONST row.
            Assert.Equal("SMU4", ((SmuIvBiasScript)f.Bias.Sequence[0]).Bias.SmuDscr.Name);

            Package damaged = new Package("damaged");
            // The delay parameter holds content the import cannot read, and the failure is
            // expected to surface as PackageImportFailureException.
            damaged.CreateTestParameterPack().AddParameter("Measurement.Timing.Delay", 0, new byte[] { 1, 2, 3 });
            Assert.Throws<PackageImportFailureException>(() => NewSetup().Import(damaged));
        }

        [Fact]
        public void XmlThroughPackageKeepsValuesAndScripts()
        {
            IvListSweepTestSetup setup = ScriptedSetup();
            // Save is called before serializing, and the deserialized copy is expected to hold the
            // rows, the literal list and the scripts.
            setup.Save();
            XmlSerializer serializer = new XmlSerializer(typeof(IvListSweepTestSetup));
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, setup);

            IvListSweepTestSetup back = (IvListSweepTestSetup)serializer.Deserialize(new StringReader(writer.ToString()));
            Assert.Equal(4, Channels(back).Count);
            Assert.Equal(new double[] { 0, 1, 2 }, back.Function.Primary.Sequence[0].Sweep.Sources);
            Assert.Equal("s2", ((SmuIvListSweepScript)back.Function.Primary.Sequence[1]).SourcesScript);
            Assert.Equal("sc", back.Function.Primary.StopConditionScript);
        }

        [Fact]
        public void PouredChunkBecomesNamedVectors()
        {
            IvListSweepTestSetup setup = ScriptedSetup();
            TestDataStream stream = setup.OpenDataStream();
            DatumDescriptorSet data = (DatumDescriptorSet)stream.Data;
            // The stream reports a record length of 3, and its data names include the VAR1 name V3
            // and the CONST current I4.
            Assert.Equal(3, stream.RecordLength);
            Assert.True(data.IndexOf(new DatumDescriptor("V3")) >= 0 && data.IndexOf(new DatumDescriptor("I4")) >= 0);

            // Columns V1, V3, V2, I1, I4; 5 samples of 2 x 3 points; I4 masked.
            var columns = new DatumDescriptorSet(Array.ConvertAll(new[] { "V1", "V3", "V2", "I1", "I4" }, n => new DatumDescriptor(n)));
            var samples = new IQualifiedDouble[5][];
            // Sample s, column c holds 10 * s + c; for example, sample 2 in column 1 (V3) holds
            // 21.
            for (int s = 0; s < 5; s++) samples[s] = Array.ConvertAll(new[] { 0, 1, 2, 3, 4 }, c => (IQualifiedDouble)new FullScaleQualifiedDouble(10 * s + c));
            // I4 is passed as the masked set, so no named vector is built for it.
            setup.PourData(new TestDataChunk(columns, samples), new DatumDescriptorSet(new DatumDescriptor("I4")));

            var v = setup.NamedVectors;
            // The VAR1 name is shaped as a row vector and the VAR2 name as a column vector, over 2
            // rows of 3 points.
            Assert.True(v["V3"].RowVector && v["V2"].ColumnVector);
            // Index [r][p] takes sample r * 3 + p. [0][2] is sample 2, so V3 holds 21; [1][0] is
            // sample 3, so V2 holds 32.
            Assert.Equal(21.0, v["V3"].Values[0][2].Value);
            Assert.Equal(32.0, v["V2"].Values[1][0].Value);
            Assert.Equal(43.0, v["I1"].Values[1][1].Value);
            // [1][2] would be sample 5, but only samples 0 to 4 were poured, so the point is NaN.
            Assert.True(double.IsNaN(v["I1"].Values[1][2].Value));
            Assert.False(setup.NamedVectors.ContainsKey("I4"));

            SetupInfo info = new SetupInfo();
            setup.GetSetupInfo(ref info);
            Assert.Equal("V2", info.Var2Name);
            Assert.Equal(new double[] { 10, 20 }, info.Var2Values);
        }

        [Fact]
        public void ResourceLabelsPoolEveryChannel()
        {
            IvListSweepTestSetup setup = NewSetup();
            AddRow(setup, "SMU2", "V2", "I2", Role.CONST);
            var labels = setup.CreateResourceLabels();
            Assert.All(new[] { "SMU1", "V1", "I1", "SMU2", "V2", "I2" }, l => Assert.True(labels.Contains(l), l));
        }

        [Fact]
        public void OptionalNamesReachSweepAndMonitor()
        {
            IvListSweepTestSetup setup = NewSetup();
            var names = (IvListSweepOptionalDataSymbolDefinition)((IIvListSweepTestSetup)setup).OptionalDataSymbolDefinition;
            names.IndexDataSymbol = "Idx";
            // The surrounding blanks are expected to be trimmed, as the "Ts" assertion below
            // shows.
            names.TimeStampSymbol = " Ts ";
            Assert.Equal("Idx", setup.Function.Sweep.IndexName);
            Assert.Equal("Ts", setup.Function.Monitor.TimeStampName);

            // A clone keeps the optional names, and its data stream lists them alongside the
            // channel data.
            var data = (DatumDescriptorSet)((IvListSweepTestSetup)setup.Clone()).OpenDataStream().Data;
            Assert.True(data.IndexOf(new DatumDescriptor("Idx")) >= 0 && data.IndexOf(new DatumDescriptor("Ts")) >= 0);
        }

        [Fact]
        public void ChannelTableRules()
        {
            // No VAR2 disables the secondary list.
            IvListSweepTestSetup setup = ScriptedSetup();
            // Row 2 is the SMU2 row, the only VAR2 row. Making it CONST leaves no VAR2, so
            // Var2Values is expected to be null.
            Channels(setup)[2].Function = Role.CONST;
            setup.AssignChannelsForMeasurement();
            SetupInfo info = new SetupInfo();
            setup.GetSetupInfo(ref info);
            Assert.Null(info.Var2Values);

            // A list sweep has no VAR1'; saving still completes.
            AddRow(setup, "SMU5", "V5", "I5", Role.VAR1P);
            // Assigning channels refuses the VAR1P row, but Save below must still complete with it
            // in the table.
            Assert.Throws<ChannelDefinitionException>(() => setup.AssignChannelsForMeasurement());
            setup.Save();
        }

        [Fact]
        public void EvaluateErrorPaths()
        {
            ScriptContext context = Context();
            IvListSweepTestSetup setup = ScriptedSetup();
            context.Define("br", "MAYBE");
            // "MAYBE" is not one of the bias retention options.
            Assert.Throws<BiasRetentionOutOfOptionsException>(() => setup.Evaluate(context));

            // A fresh setup and context are used so that only the delay script differs.
            setup = ScriptedSetup();
            // "h" is a plain double in Context rather than a vector, so the delay script fails
            // numeric-vector evaluation.
            setup.Function.Timing.DelayTimeScript = "h";
            Assert.Throws<NonNumericVectorScriptException>(() => setup.Evaluate(Context()));
        }
    }
}
