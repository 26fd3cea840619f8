/*
 * Holds a multi-channel I/V sweep setup in which a table of channel rows decides which primary
 * sweep ranges, secondary sweep, constant biases, monitors and ports exist. ApplyChannels rebuilds
 * those sequences from the table and keeps earlier items where it can. Evaluate runs the scripts
 * held by the ranges and the other parts against a script context and writes the numeric results
 * into their values. Pack and Unpack move the same settings to and from a parameter pack under
 * position-indexed keys. Unpack only fills items that already exist, so the table must be applied
 * before it runs. The IO properties expose internal state for XML serialization.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>Multi-channel I/V sweep function of script parts; it holds its channel table.</summary>
    [XmlRoot("MultiChannelIvSweepScriptFunction", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    [XmlInclude(typeof(SmuSweepRangeScript))]
    public class MultiChannelIvSweepScriptFunction : MultiChannelIvSweepSetupFunctionBase, IMultiChannelIvSweepScriptFunction
    {
        /// <summary>The function bound to a test setup; XML goes through Function.</summary>
        public class Binding
        {
            /// <summary>
            /// Bound and Function both read this field. Function is the member that is serialized,
            /// while Bound is hidden from XML.
            /// </summary>
            private MultiChannelIvSweepScriptFunction bound;

            /// <summary>
            /// The default function uses Setup.GlobalContext through the parameterless constructor
            /// of MultiChannelIvSweepScriptFunction.
            /// </summary>
            public Binding()
                : this(new MultiChannelIvSweepScriptFunction())
            {
            }

            public Binding(MultiChannelIvSweepScriptFunction function)
            {
                Function = function;
            }

            [XmlIgnore]
            public MultiChannelIvSweepScriptFunction Bound
            {
                get { return bound; }
            }

            public MultiChannelIvSweepScriptFunction Function
            {
                get { return bound; }
                set
                {
                    // Null is rejected, so after any constructor or assignment bound refers to a
                    // function.
                    Throw.ForNull(value);
                    bound = value;
                }
            }
        }

        /// <summary>
        /// Key prefixes for Pack and Unpack; a setting name such as "Start" is appended, giving
        /// "Measurement.Primary.Start" with the item position as index.
        /// </summary>
        private const string Primary = "Measurement.Primary.";
        private const string Secondary = "Measurement.Secondary.";
        private const string BiasKey = "Measurement.Bias.";

        /// <summary>
        /// Shared with spgu and passed to ApplyToBias, ApplyToMonitor and port.Sequence.Add when
        /// ApplyChannels creates items, so all of them build against the same context.
        /// </summary>
        private readonly ISetupContext context;
        private readonly NullHrAdcScript hrAdc;
        private MultiChannelIvSweepMonitorSetup monitor;
        /// <summary>
        /// The channel table that ApplyChannels turns into sequences. Changing it, through
        /// ChannelsIO or Channels, has no effect on the sequences until ApplyChannels runs.
        /// </summary>
        private List<ChannelUnitDefinition> channels = new List<ChannelUnitDefinition>();
        private IvSweepTimingScript timing;
        private HsAdcAutoAveragingScript hsAdcAuto;
        private HsAdcManualAveragingScript hsAdcManual;
        private HsAdcPlcAveragingScript hsAdcPlc;
        private MultiChannelPortScript port;
        private MultiChannelSpguScript spgu;

        public MultiChannelIvSweepScriptFunction()
            : this(Setup.GlobalContext)
        {
        }

        /// <summary>
        /// The base receives a source setup, with a range sequence and a secondary sweep, and a
        /// bias setup. The parts are then created, and the default table with a constant row is
        /// applied last because ApplyChannels needs monitor, port and context to be set.
        /// </summary>
        public MultiChannelIvSweepScriptFunction(ISetupContext context)
            : base(new MultiChannelIvSweepSourceSetup(new PrimaryMultiChannelIvSweepSetup(new SmuIvSweepRangeSetupSequence()), new SecondaryIvSweepSetup()),
                   new IvSweepBiasSetup(new BiasScriptSequence()))
        {
            Throw.ForNull(context);
            this.context = context;
            hrAdc = new NullHrAdcScript();
            monitor = new MultiChannelIvSweepMonitorSetup(new MonitorScriptSequence());
            timing = new IvSweepTimingScript();
            hsAdcAuto = new HsAdcAutoAveragingScript();
            hsAdcManual = new HsAdcManualAveragingScript();
            hsAdcPlc = new HsAdcPlcAveragingScript();
            port = new MultiChannelPortScript();
            spgu = new MultiChannelSpguScript(context);
            SetDefaultChannels(true);
        }

        /// <summary>
        /// Each part is cloned so that editing the copy leaves the source unchanged. The context is
        /// shared and the empty HR ADC part is made anew.
        /// </summary>
        protected MultiChannelIvSweepScriptFunction(MultiChannelIvSweepScriptFunction x)
            : base(x)
        {
            context = x.context;
            hrAdc = new NullHrAdcScript();
            timing = (IvSweepTimingScript)x.timing.Clone();
            hsAdcAuto = (HsAdcAutoAveragingScript)x.hsAdcAuto.Clone();
            hsAdcManual = (HsAdcManualAveragingScript)x.hsAdcManual.Clone();
            hsAdcPlc = (HsAdcPlcAveragingScript)x.hsAdcPlc.Clone();
            port = (MultiChannelPortScript)x.port.Clone();
            spgu = (MultiChannelSpguScript)x.spgu.Clone();
            monitor = (MultiChannelIvSweepMonitorSetup)x.monitor.Clone();
            // Each row is cloned, so edits to the copy's table never reach the source table.
            channels = x.channels.ConvertAll(c => (ChannelUnitDefinition)c.Clone());
        }

        // The smallest valid function: one VAR1 channel, no constants.
        public static MultiChannelIvSweepScriptFunction CreateMinimum(ISetupContext context)
        {
            MultiChannelIvSweepScriptFunction function = new MultiChannelIvSweepScriptFunction(context);
            // Replaces the constructor's table, which has a constant row, with the one lacking it
            // and applies it again, so the function ends with no bias items from the table.
            function.SetDefaultChannels(false);
            return function;
        }

        // The high-resolution A/D converter stays empty in this test.
        [XmlIgnore]
        public NullHrAdcScript HrAdc
        {
            get { return hrAdc; }
        }

        [XmlIgnore]
        public MultiChannelIvSweepMonitorSetup Monitor
        {
            get { return monitor; }
        }

        public SmuSweepRangeScript Range(int index)
        {
            // The cast throws when the range at that position holds some other sweep type. Ranges
            // created by ApplyChannels hold a SmuSweepRangeScript.
            return (SmuSweepRangeScript)Sweep.Primary.Sequence[index].Sweep;
        }

        /// <summary>
        /// This is the live list and not a copy; after editing it, call ApplyChannels.
        /// </summary>
        internal List<ChannelUnitDefinition> Channels
        {
            get { return channels; }
        }

        // Parts saved as they are, then the XML mirrors.
        public IvSweepTimingScript Timing
        {
            get { return timing; }
            set { timing = value; }
        }

        public HsAdcAutoAveragingScript HsAdcAuto
        {
            get { return hsAdcAuto; }
            set { hsAdcAuto = value; }
        }

        public HsAdcManualAveragingScript HsAdcManual
        {
            get { return hsAdcManual; }
            set { hsAdcManual = value; }
        }

        public HsAdcPlcAveragingScript HsAdcPlc
        {
            get { return hsAdcPlc; }
            set { hsAdcPlc = value; }
        }

        public MultiChannelPortScript Port
        {
            get { return port; }
            set { port = value; }
        }

        public MultiChannelSpguScript Spgu
        {
            get { return spgu; }
            set { spgu = value; }
        }

        public ChannelUnitDefinition[] ChannelsIO
        {
            // Returns a copy, so changing the array does not change the table.
            get { return channels.ToArray(); }
            // A null array becomes an empty table. Setting the table does not apply it.
            set { channels = new List<ChannelUnitDefinition>(value ?? new ChannelUnitDefinition[0]); }
        }

        // Locus, scale and step count; the ranges stay.
        public PrimaryMultiChannelIvSweepSetup PrimaryIO
        {
            get { return Sweep.Primary; }
            set
            {
                // The ranges are read out before the primary is replaced and written into the new
                // primary's sequence, so replacing the primary keeps the range items already held.
                SmuIvSweepRangeSetup[] ranges = RangesIO;
                Sweep.Primary = Verify.NotNull(value);
                RangesIO = ranges;
            }
        }

        [XmlArrayItem(typeof(SmuIvSweepRangeSetup))]
        public SmuIvSweepRangeSetup[] RangesIO
        {
            // RangesIO reads and writes the primary sequence directly, whichever primary is
            // current.
            get { return Sweep.Primary.Sequence.SetupSequenceIO; }
            set { Sweep.Primary.Sequence.SetupSequenceIO = value; }
        }

        public SmuSecondarySweepSetup SecondaryIO
        {
            get { return Sweep.Secondary.Sweep; }
            set { Sweep.Secondary.Sweep = Verify.NotNull(value); }
        }

        // Text: the bias switch enum has the same XML name.
        public string SecondaryEffectiveIO
        {
            // The value is the enum member name. Enum.Parse throws on null or on a name that is
            // not a member, and it matches case-sensitively.
            get { return Sweep.Secondary.Effective.ToString(); }
            set { Sweep.Secondary.Effective = (SecondaryIvSweepSetup.SetupSwitch)Enum.Parse(typeof(SecondaryIvSweepSetup.SetupSwitch), value); }
        }

        [XmlArrayItem(typeof(SmuIvBiasScript))]
        public ChannelUnitBiasSetup[] BiasIO
        {
            get { return Bias.Sequence.SetupSequenceIO; }
            set { Bias.Sequence.SetupSequenceIO = value; }
        }

        [XmlArrayItem(typeof(SmuIvMonitorScript))]
        public ChannelUnitMonitorSetup[] MonitorIO
        {
            get { return monitor.Sequence.SetupSequenceIO; }
            set { monitor.Sequence.SetupSequenceIO = value; }
        }

        public string IndexNameIO
        {
            get { return Sweep.IndexName; }
            set { Sweep.IndexName = value; }
        }

        public string TimeStampNameIO
        {
            get { return monitor.TimeStampName; }
            set { monitor.TimeStampName = value; }
        }

        public override object Clone()
        {
            return new MultiChannelIvSweepScriptFunction(this);
        }

        // Every part back to its defaults, default table.
        public override void Preset(ISetupContext context)
        {
            // The base is preset first, then each part. The sequences are cleared before
            // SetDefaultChannels, so ApplyChannels finds no old items to reuse and builds every
            // item fresh.
            base.Preset(context);
            timing.Preset();
            hsAdcAuto.Preset();
            hsAdcManual.Preset();
            hsAdcPlc.Preset();
            Sweep.Primary.Sequence.Clear();
            Bias.Sequence.Clear();
            monitor.Sequence.Clear();
            port.Sequence.Clear();
            SetDefaultChannels(true);
        }

        public void Evaluate(IScriptContext context)
        {
            // A null context is rejected before anything is evaluated.
            Throw.ForNull(context);
            foreach (SmuIvSweepRangeSetup range in RangesIO) {
                // Only range sweeps that implement IScript are evaluated; other ranges keep their
                // values.
                IScript script = range.Sweep as IScript;
                if (script != null) {
                    script.Evaluate(context);
                }
            }
            // After the ranges, the order is timing, the three HS ADC averaging parts, port and
            // then spgu.
            timing.Evaluate(context);
            hsAdcAuto.Evaluate(context);
            hsAdcManual.Evaluate(context);
            hsAdcPlc.Evaluate(context);
            port.Evaluate(context);
            spgu.Evaluate(context);
        }

        // Every part but the monitors (the rows make them); ranges, biases and ports by position.
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            // Locus and scale are packed by descriptor name and the step count as a number, each
            // at index 0.
            PrimaryMultiChannelIvSweepSetup primary = Sweep.Primary;
            package.AddParameter(Primary + "Locus", 0, primary.Locus.Name);
            package.AddParameter(Primary + "Scale", 0, primary.Scale.Name);
            package.AddParameter(Primary + "StepCount", 0, primary.StepCount.Value);
            for (int i = 0; i < primary.Sequence.Count; ++i) {
                SmuSweepRangeSetup range = primary.Sequence[i].Sweep;
                // A range that is not scripted gets a new SmuSweepRangeScript with null script
                // texts, so only the range's own values are available to ScriptParameter.Pack.
                // With three ranges, Start is packed at indexes 0, 1 and 2.
                SmuSweepRangeScript script = range as SmuSweepRangeScript ?? new SmuSweepRangeScript();
                ScriptParameter.Pack(package, Primary + "Start", i, script.StartScript, range.Start);
                ScriptParameter.Pack(package, Primary + "Stop", i, script.StopScript, range.Stop);
                ScriptParameter.Pack(package, Primary + "Compliance", i, script.ComplianceScript, range.Compliance);
                package.AddParameter(Primary + "PowerCompliance", i, range.PowerCompliance.Value);
            }

            // The secondary sweep is packed as plain values at index 0, whether or not it is
            // enabled.
            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            package.AddParameter(Secondary + "Start", 0, secondary.Start.Value);
            package.AddParameter(Secondary + "Stop", 0, secondary.Stop.Value);
            package.AddParameter(Secondary + "Step", 0, secondary.StepWidth.Value);
            package.AddParameter(Secondary + "Compliance", 0, secondary.Compliance.Value);
            package.AddParameter(Secondary + "PowerCompliance", 0, secondary.PowerCompliance.Value);

            // Items that are not SmuIvBiasSetup are skipped, but they still use up their index, so
            // positions match those in Unpack.
            for (int i = 0; i < Bias.Sequence.Count; ++i) {
                SmuIvBiasSetup bias = Bias.Sequence[i] as SmuIvBiasSetup;
                if (bias != null) {
                    package.AddParameter(BiasKey + "SourceMode", i, bias.Bias.SourceMode.Name);
                    package.AddParameter(BiasKey + "Source", i, bias.Bias.Source.Value);
                    package.AddParameter(BiasKey + "Compliance", i, bias.Bias.Compliance.Value);
                }
            }

            // The remaining parts pack themselves under their own keys.
            timing.Pack(package);
            ScriptParameter.PackHsAdc(package, hsAdcAuto, hsAdcManual, hsAdcPlc);
            port.Pack(package);
            spgu.Pack(package);
        }

        // Into the ranges, biases and ports the rows made, by position; port units translated.
        public void Unpack(IParameterPack package, TranslationSet translations)
        {
            // Both arguments are required, even though only the port uses the translations.
            Throw.ForNull(package);
            Throw.ForNull(translations);
            PrimaryMultiChannelIvSweepSetup primary = Sweep.Primary;
            IDescriptor found;
            // ReadString returns an empty string for a missing key. When no descriptor is found,
            // the current locus is kept, and the scale works the same way.
            found = SweepMode.FindInLoci(ReadString(package, Primary + "Locus", 0));
            if (found != null) {
                primary.Locus = found;
            }
            found = SweepScale.FindInSet(ReadString(package, Primary + "Scale", 0));
            if (found != null) {
                primary.Scale = found;
            }
            // The step count has no script slot, so null is passed for the script setter.
            ScriptParameter.Unpack(package, Primary + "StepCount", 0, null, v => primary.StepCount = v);
            for (int i = 0; i < primary.Sequence.Count; ++i) {
                // Only existing positions are filled, and ranges that are not scripted are
                // skipped. Packed indexes beyond the current range count are ignored.
                SmuSweepRangeScript range = primary.Sequence[i].Sweep as SmuSweepRangeScript;
                if (range != null) {
                    ScriptParameter.Unpack(package, Primary + "Start", i, t => range.StartScript = t, v => range.Start = v);
                    ScriptParameter.Unpack(package, Primary + "Stop", i, t => range.StopScript = t, v => range.Stop = v);
                    ScriptParameter.Unpack(package, Primary + "Compliance", i, t => range.ComplianceScript = t, v => range.Compliance = v);
                    // Power compliance is stored as a raw double through PowerComplianceIO, so
                    // only the number of the unpacked value is kept.
                    ScriptParameter.Unpack(package, Primary + "PowerCompliance", i, null, v => range.PowerComplianceIO = v.Value);
                }
            }

            // The secondary sweep takes plain values only, all at index 0.
            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            ScriptParameter.Unpack(package, Secondary + "Start", 0, null, v => secondary.Start = v);
            ScriptParameter.Unpack(package, Secondary + "Stop", 0, null, v => secondary.Stop = v);
            ScriptParameter.Unpack(package, Secondary + "Step", 0, null, v => secondary.StepWidth = v);
            ScriptParameter.Unpack(package, Secondary + "Compliance", 0, null, v => secondary.Compliance = v);
            ScriptParameter.Unpack(package, Secondary + "PowerCompliance", 0, null, v => secondary.PowerComplianceIO = v.Value);

            for (int i = 0; i < Bias.Sequence.Count; ++i) {
                SmuIvBiasSetup bias = Bias.Sequence[i] as SmuIvBiasSetup;
                if (bias != null) {
                    // The bias mode is matched by name like the locus; an unknown or missing name
                    // keeps the current mode.
                    found = BiasSourceMode.FindInSet(ReadString(package, BiasKey + "SourceMode", i));
                    if (found != null) {
                        bias.Bias.SourceMode = found;
                    }
                    ScriptParameter.Unpack(package, BiasKey + "Source", i, null, v => bias.Bias.Source = v);
                    ScriptParameter.Unpack(package, BiasKey + "Compliance", i, null, v => bias.Bias.Compliance = v);
                }
            }

            // Only the port receives the translations, for unit names.
            timing.Unpack(package);
            ScriptParameter.UnpackHsAdc(package, hsAdcAuto, hsAdcManual, hsAdcPlc);
            port.Unpack(package, translations);
            spgu.Unpack(package);
        }

        // Rows into ranges (VAR1), secondary (VAR2), biases (CONST), monitors and ports (all). Items
        // are kept by unit, else by position; ports only while their unit text stays.
        internal void ApplyChannels()
        {
            // The old items are taken as arrays before clearing, so Take can still reuse them
            // after the sequences are empty.
            SmuIvSweepRangeSetupSequence ranges = Sweep.Primary.Sequence;
            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            object[] oldRanges = ranges.SetupSequenceIO;
            object[] oldBiases = Bias.Sequence.SetupSequenceIO;
            object[] oldMonitors = monitor.Sequence.SetupSequenceIO;
            object[] oldPorts = port.Sequence.SetupSequenceIO;
            ranges.Clear();
            Bias.Sequence.Clear();
            monitor.Sequence.Clear();
            port.Sequence.Clear();
            // The secondary sweep stays disabled unless a VAR2 row enables it. With two VAR2 rows,
            // the later row's unit, name and mode win.
            secondary.Enabled = false;

            // Rows are handled in table order, so ranges are appended in the order of the VAR1
            // rows.
            foreach (ChannelUnitDefinition channel in channels) {
                SmuDescriptor unit = channel.Unit;
                // Only mode V selects the voltage switch; every other mode selects I.
                bool v = channel.Mode == ChannelUnitDefinition.ChannelMode.V;
                switch (channel.Function) {
                    case ChannelUnitDefinition.ChannelFunction.VAR1:
                        // ranges.Count is the position the next range will take. It is passed
                        // together with the unit and a selector that reads a range's unit. A null
                        // result means no old range was reused, and a new scripted range is
                        // appended.
                        SmuIvSweepRangeSetup range = ScriptParameter.Take<SmuIvSweepRangeSetup>(oldRanges, ranges.Count, unit, r => r.Sweep.SmuDscr, channels, ranges.Add);
                        if (range == null) {
                            range = new SmuIvSweepRangeSetup(new SmuSweepRangeScript());
                            ranges.Add(range);
                        }
                        // Unit, datum name and V/I switch are written whether the range was reused
                        // or newly made.
                        range.Sweep.SmuDscr = unit;
                        range.Sweep.DatumName = channel.DatumName;
                        range.Effective = v ? SmuIvSweepRangeSetup.SetupSwitch.V : SmuIvSweepRangeSetup.SetupSwitch.I;
                        break;
                    case ChannelUnitDefinition.ChannelFunction.VAR2:
                        secondary.Enabled = true;
                        secondary.SmuDscr = unit;
                        secondary.DatumName = channel.DatumName;
                        Sweep.Secondary.Effective = v ? SecondaryIvSweepSetup.SetupSwitch.V : SecondaryIvSweepSetup.SetupSwitch.I;
                        break;
                    case ChannelUnitDefinition.ChannelFunction.CONST:
                        channel.ApplyToBias(Bias.Sequence, oldBiases, channels, context);
                        break;
                }
                // Every row gets a monitor, whatever its function.
                channel.ApplyToMonitor(monitor.Sequence, oldMonitors, channels, context);

                // A port is reused when its script text, or else its unit name, equals the row's
                // unit text, ignoring case. The position is passed as -1. When nothing matches, a
                // new port is added for the unit.
                SmuPortScript smuPort = ScriptParameter.Take<SmuPortScript>(oldPorts, -1,
                    p => string.Equals(p.SmuDscrScript ?? p.SmuDscr.Name, channel.UnitIO, StringComparison.OrdinalIgnoreCase), null, port.Sequence.Add)
                    ?? (SmuPortScript)port.Sequence.Add(context, unit);
                // The unit and its script text are rewritten even on a reused port.
                smuPort.SmuDscr = unit;
                smuPort.SmuDscrScript = channel.UnitScript;
            }
        }

        // Sweep, bias and monitor names, then the time stamp and index columns.
        protected override void CollectDatumNames(IList<string> names)
        {
            // Names come in this order: base names, monitor names, the time stamp column and then
            // the index column.
            base.CollectDatumNames(names);
            ChannelUnitDefinition.CollectMonitorNames(monitor.Sequence, names);
            names.Add(monitor.TimeStampName);
            names.Add(Sweep.IndexName);
        }

        // The default table, then applied.
        private void SetDefaultChannels(bool withConstant)
        {
            // The previous table is dropped and the new one applied, so the sequences follow the
            // new rows.
            channels = ChannelUnitDefinition.CreateDefaultTable(withConstant);
            ApplyChannels();
        }

        /// <summary>
        /// Never returns null. A missing parameter or a null value gives an empty string, which the
        /// descriptor lookups in Unpack receive.
        /// </summary>
        private static string ReadString(IParameterPack package, string name, int index)
        {
            string text = null;
            Parameter parameter = package.Parameters[name, index];
            if (parameter != null) {
                parameter.GetValue(out text);
            }
            return text ?? string.Empty;
        }
    }

    /// <summary>Sweep range of one VAR1 channel; start, stop and compliance take a value or a script (a value clears it).</summary>
    [XmlRoot("SmuSweepRangeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class SmuSweepRangeScript : SmuSweepRangeSetup, IScript
    {
        /// <summary>
        /// A null script means the numeric value is in use. Otherwise the script text is kept and
        /// Evaluate writes its result into the value.
        /// </summary>
        private string startScript;
        private string stopScript;
        private string complianceScript;

        public SmuSweepRangeScript()
        {
        }

        protected SmuSweepRangeScript(SmuSweepRangeScript x)
            : base(x)
        {
            startScript = x.startScript;
            stopScript = x.stopScript;
            complianceScript = x.complianceScript;
        }

        [XmlIgnore]
        public override IQualifiedDouble Start
        {
            get { return base.Start; }
            set
            {
                // Setting a value clears the script, so the value alone is kept from then on.
                base.Start = value;
                startScript = null;
            }
        }

        public string StartScript
        {
            get { return startScript; }
            // Setting a script leaves the current value, so a later Start assignment will discard
            // the script. When restoring, order matters.
            set { startScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble Stop
        {
            get { return base.Stop; }
            set
            {
                base.Stop = value;
                stopScript = null;
            }
        }

        public string StopScript
        {
            get { return stopScript; }
            set { stopScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble Compliance
        {
            get { return base.Compliance; }
            set
            {
                base.Compliance = value;
                complianceScript = null;
            }
        }

        public string ComplianceScript
        {
            get { return complianceScript; }
            set { complianceScript = value; }
        }

        public override object Clone()
        {
            return new SmuSweepRangeScript(this);
        }

        // Writes through base so the scripts stay.
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            if (startScript != null) {
                // EvaluateAsNumeric gives the value. A null script leaves the current value, so
                // Evaluate can run again with the scripts still in place.
                base.Start = context.EvaluateAsNumeric(startScript);
            }
            if (stopScript != null) {
                base.Stop = context.EvaluateAsNumeric(stopScript);
            }
            if (complianceScript != null) {
                base.Compliance = context.EvaluateAsNumeric(complianceScript);
            }
        }
    }
}
