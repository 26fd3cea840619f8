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
            public Binding() : this(new MultiChannelIvSweepScriptFunction()) { }

            public Binding(MultiChannelIvSweepScriptFunction function) { Function = function; }

            [XmlIgnore]
            public MultiChannelIvSweepScriptFunction Bound { get; private set; }

            public MultiChannelIvSweepScriptFunction Function { get { return Bound; } set { Throw.ForNull(value); Bound = value; } }
        }

        private const string Primary = "Measurement.Primary.", Secondary = "Measurement.Secondary.";
        private const string BiasKey = "Measurement.Bias.";

        private readonly ISetupContext context;

        public MultiChannelIvSweepScriptFunction() : this(Setup.GlobalContext) { }

        public MultiChannelIvSweepScriptFunction(ISetupContext context)
            : base(new MultiChannelIvSweepSourceSetup(new PrimaryMultiChannelIvSweepSetup(new SmuIvSweepRangeSetupSequence()), new SecondaryIvSweepSetup()),
                   new IvSweepBiasSetup(new BiasScriptSequence()))
        {
            Throw.ForNull(context);
            this.context = context;
            Spgu = new MultiChannelSpguScript(context);
            SetDefaultChannels(true);
        }

        protected MultiChannelIvSweepScriptFunction(MultiChannelIvSweepScriptFunction x)
            : base(x)
        {
            context = x.context;
            Timing = (IvSweepTimingScript)x.Timing.Clone();
            HsAdcAuto = (HsAdcAutoAveragingScript)x.HsAdcAuto.Clone();
            HsAdcManual = (HsAdcManualAveragingScript)x.HsAdcManual.Clone();
            HsAdcPlc = (HsAdcPlcAveragingScript)x.HsAdcPlc.Clone();
            Port = (MultiChannelPortScript)x.Port.Clone();
            Spgu = (MultiChannelSpguScript)x.Spgu.Clone();
            Monitor = (MultiChannelIvSweepMonitorSetup)x.Monitor.Clone();
            Channels = x.Channels.ConvertAll(c => (ChannelUnitDefinition)c.Clone());
        }

        // The smallest valid function: one VAR1 channel, no constants.
        public static MultiChannelIvSweepScriptFunction CreateMinimum(ISetupContext context)
        {
            MultiChannelIvSweepScriptFunction function = new MultiChannelIvSweepScriptFunction(context);
            function.SetDefaultChannels(false);
            return function;
        }

        // The high-resolution A/D converter stays empty in this test.
        [XmlIgnore]
        public NullHrAdcScript HrAdc { get; } = new NullHrAdcScript();

        [XmlIgnore]
        public MultiChannelIvSweepMonitorSetup Monitor { get; private set; } = new MultiChannelIvSweepMonitorSetup(new MonitorScriptSequence());

        public SmuSweepRangeScript Range(int index) { return (SmuSweepRangeScript)Sweep.Primary.Sequence[index].Sweep; }

        internal List<ChannelUnitDefinition> Channels { get; private set; } = new List<ChannelUnitDefinition>();

        // Parts saved as they are, then the XML mirrors.
        public IvSweepTimingScript Timing { get; set; } = new IvSweepTimingScript();
        public HsAdcAutoAveragingScript HsAdcAuto { get; set; } = new HsAdcAutoAveragingScript();
        public HsAdcManualAveragingScript HsAdcManual { get; set; } = new HsAdcManualAveragingScript();
        public HsAdcPlcAveragingScript HsAdcPlc { get; set; } = new HsAdcPlcAveragingScript();
        public MultiChannelPortScript Port { get; set; } = new MultiChannelPortScript();
        public MultiChannelSpguScript Spgu { get; set; }

        public ChannelUnitDefinition[] ChannelsIO { get { return Channels.ToArray(); } set { Channels = new List<ChannelUnitDefinition>(value ?? new ChannelUnitDefinition[0]); } }

        // Locus, scale and step count; the ranges stay.
        public PrimaryMultiChannelIvSweepSetup PrimaryIO
        {
            get { return Sweep.Primary; }
            set
            {
                SmuIvSweepRangeSetup[] ranges = RangesIO;
                Sweep.Primary = Verify.NotNull(value);
                RangesIO = ranges;
            }
        }

        [XmlArrayItem(typeof(SmuIvSweepRangeSetup))]
        public SmuIvSweepRangeSetup[] RangesIO { get { return Sweep.Primary.Sequence.SetupSequenceIO; } set { Sweep.Primary.Sequence.SetupSequenceIO = value; } }

        public SmuSecondarySweepSetup SecondaryIO { get { return Sweep.Secondary.Sweep; } set { Sweep.Secondary.Sweep = Verify.NotNull(value); } }

        // Text: the bias switch enum has the same XML name.
        public string SecondaryEffectiveIO { get { return Sweep.Secondary.Effective.ToString(); } set { Sweep.Secondary.Effective = (SecondaryIvSweepSetup.SetupSwitch)Enum.Parse(typeof(SecondaryIvSweepSetup.SetupSwitch), value); } }

        [XmlArrayItem(typeof(SmuIvBiasScript))]
        public ChannelUnitBiasSetup[] BiasIO { get { return Bias.Sequence.SetupSequenceIO; } set { Bias.Sequence.SetupSequenceIO = value; } }

        [XmlArrayItem(typeof(SmuIvMonitorScript))]
        public ChannelUnitMonitorSetup[] MonitorIO { get { return Monitor.Sequence.SetupSequenceIO; } set { Monitor.Sequence.SetupSequenceIO = value; } }

        public string IndexNameIO { get { return Sweep.IndexName; } set { Sweep.IndexName = value; } }

        public string TimeStampNameIO { get { return Monitor.TimeStampName; } set { Monitor.TimeStampName = value; } }

        public override object Clone()
        {
            return new MultiChannelIvSweepScriptFunction(this);
        }

        // Every part back to its defaults, default table.
        public override void Preset(ISetupContext context)
        {
            base.Preset(context);
            Timing.Preset();
            HsAdcAuto.Preset();
            HsAdcManual.Preset();
            HsAdcPlc.Preset();
            Sweep.Primary.Sequence.Clear();
            Bias.Sequence.Clear();
            Monitor.Sequence.Clear();
            Port.Sequence.Clear();
            SetDefaultChannels(true);
        }

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            foreach (SmuIvSweepRangeSetup range in RangesIO) {
                (range.Sweep as IScript)?.Evaluate(context);
            }
            Timing.Evaluate(context);
            HsAdcAuto.Evaluate(context);
            HsAdcManual.Evaluate(context);
            HsAdcPlc.Evaluate(context);
            Port.Evaluate(context);
            Spgu.Evaluate(context);
        }

        // Every part but the monitors (the rows make them); ranges, biases and ports by position.
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            PrimaryMultiChannelIvSweepSetup primary = Sweep.Primary;
            package.AddParameter(Primary + "Locus", 0, primary.Locus.Name);
            package.AddParameter(Primary + "Scale", 0, primary.Scale.Name);
            package.AddParameter(Primary + "StepCount", 0, primary.StepCount.Value);
            for (int i = 0; i < primary.Sequence.Count; ++i) {
                SmuSweepRangeSetup range = primary.Sequence[i].Sweep;
                SmuSweepRangeScript script = range as SmuSweepRangeScript ?? new SmuSweepRangeScript();
                ScriptParameter.Pack(package, Primary + "Start", i, script.StartScript, range.Start);
                ScriptParameter.Pack(package, Primary + "Stop", i, script.StopScript, range.Stop);
                ScriptParameter.Pack(package, Primary + "Compliance", i, script.ComplianceScript, range.Compliance);
                package.AddParameter(Primary + "PowerCompliance", i, range.PowerCompliance.Value);
            }

            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            package.AddParameter(Secondary + "Start", 0, secondary.Start.Value);
            package.AddParameter(Secondary + "Stop", 0, secondary.Stop.Value);
            package.AddParameter(Secondary + "Step", 0, secondary.StepWidth.Value);
            package.AddParameter(Secondary + "Compliance", 0, secondary.Compliance.Value);
            package.AddParameter(Secondary + "PowerCompliance", 0, secondary.PowerCompliance.Value);

            for (int i = 0; i < Bias.Sequence.Count; ++i) {
                SmuIvBiasSetup bias = Bias.Sequence[i] as SmuIvBiasSetup;
                if (bias != null) {
                    package.AddParameter(BiasKey + "SourceMode", i, bias.Bias.SourceMode.Name);
                    package.AddParameter(BiasKey + "Source", i, bias.Bias.Source.Value);
                    package.AddParameter(BiasKey + "Compliance", i, bias.Bias.Compliance.Value);
                }
            }

            Timing.Pack(package);
            ScriptParameter.PackHsAdc(package, HsAdcAuto, HsAdcManual, HsAdcPlc);
            Port.Pack(package);
            Spgu.Pack(package);
        }

        // Into the ranges, biases and ports the rows made, by position; port units translated.
        public void Unpack(IParameterPack package, TranslationSet translations)
        {
            Throw.ForNull(package);
            Throw.ForNull(translations);
            PrimaryMultiChannelIvSweepSetup primary = Sweep.Primary;
            IDescriptor found;
            if ((found = SweepMode.FindInLoci(ReadString(package, Primary + "Locus", 0))) != null) primary.Locus = found;
            if ((found = SweepScale.FindInSet(ReadString(package, Primary + "Scale", 0))) != null) primary.Scale = found;
            ScriptParameter.Unpack(package, Primary + "StepCount", 0, null, v => primary.StepCount = v);
            for (int i = 0; i < primary.Sequence.Count; ++i) {
                SmuSweepRangeScript range = primary.Sequence[i].Sweep as SmuSweepRangeScript;
                if (range != null) {
                    ScriptParameter.Unpack(package, Primary + "Start", i, t => range.StartScript = t, v => range.Start = v);
                    ScriptParameter.Unpack(package, Primary + "Stop", i, t => range.StopScript = t, v => range.Stop = v);
                    ScriptParameter.Unpack(package, Primary + "Compliance", i, t => range.ComplianceScript = t, v => range.Compliance = v);
                    ScriptParameter.Unpack(package, Primary + "PowerCompliance", i, null, v => range.PowerComplianceIO = v.Value);
                }
            }

            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            ScriptParameter.Unpack(package, Secondary + "Start", 0, null, v => secondary.Start = v);
            ScriptParameter.Unpack(package, Secondary + "Stop", 0, null, v => secondary.Stop = v);
            ScriptParameter.Unpack(package, Secondary + "Step", 0, null, v => secondary.StepWidth = v);
            ScriptParameter.Unpack(package, Secondary + "Compliance", 0, null, v => secondary.Compliance = v);
            ScriptParameter.Unpack(package, Secondary + "PowerCompliance", 0, null, v => secondary.PowerComplianceIO = v.Value);

            for (int i = 0; i < Bias.Sequence.Count; ++i) {
                SmuIvBiasSetup bias = Bias.Sequence[i] as SmuIvBiasSetup;
                if (bias != null) {
                    if ((found = BiasSourceMode.FindInSet(ReadString(package, BiasKey + "SourceMode", i))) != null) bias.Bias.SourceMode = found;
                    ScriptParameter.Unpack(package, BiasKey + "Source", i, null, v => bias.Bias.Source = v);
                    ScriptParameter.Unpack(package, BiasKey + "Compliance", i, null, v => bias.Bias.Compliance = v);
                }
            }

            Timing.Unpack(package);
            ScriptParameter.UnpackHsAdc(package, HsAdcAuto, HsAdcManual, HsAdcPlc);
            Port.Unpack(package, translations);
            Spgu.Unpack(package);
        }

        // Rows into ranges (VAR1), secondary (VAR2), biases (CONST), monitors and ports (all). Items
        // are kept by unit, else by position; ports only while their unit text stays.
        internal void ApplyChannels()
        {
            SmuIvSweepRangeSetupSequence ranges = Sweep.Primary.Sequence;
            SmuSecondarySweepSetup secondary = Sweep.Secondary.Sweep;
            object[] oldRanges = ranges.SetupSequenceIO, oldBiases = Bias.Sequence.SetupSequenceIO;
            object[] oldMonitors = Monitor.Sequence.SetupSequenceIO, oldPorts = Port.Sequence.SetupSequenceIO;
            ranges.Clear();
            Bias.Sequence.Clear();
            Monitor.Sequence.Clear();
            Port.Sequence.Clear();
            secondary.Enabled = false;

            foreach (ChannelUnitDefinition channel in Channels) {
                SmuDescriptor unit = channel.Unit;
                bool v = channel.Mode == ChannelUnitDefinition.ChannelMode.V;
                switch (channel.Function) {
                    case ChannelUnitDefinition.ChannelFunction.VAR1:
                        SmuIvSweepRangeSetup range = ScriptParameter.Take<SmuIvSweepRangeSetup>(oldRanges, ranges.Count, unit, r => r.Sweep.SmuDscr, Channels, ranges.Add);
                        if (range == null) ranges.Add(range = new SmuIvSweepRangeSetup(new SmuSweepRangeScript()));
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
                        SmuIvBiasSetup bias = ScriptParameter.Take<SmuIvBiasSetup>(oldBiases, Bias.Sequence.Count, unit, b => b.Bias.SmuDscr, Channels, Bias.Sequence.Add)
                            ?? (SmuIvBiasSetup)Bias.Sequence.Add(context, unit);
                        bias.Bias.SmuDscr = unit;
                        bias.Bias.DatumName = channel.DatumName;
                        bias.Effective = v ? SmuIvBiasSetup.SetupSwitch.V : SmuIvBiasSetup.SetupSwitch.I;
                        bias.Bias.SourceMode = v ? BiasSourceMode.V : BiasSourceMode.I;
                        bias.Dependent = false;
                        break;
                }
                SmuIvMonitorSetup item = ScriptParameter.Take<SmuIvMonitorSetup>(oldMonitors, Monitor.Sequence.Count, unit, m => m.SmuDscr, Channels, Monitor.Sequence.Add)
                    ?? (SmuIvMonitorSetup)Monitor.Sequence.Add(context, unit);
                item.SmuDscr = unit;
                item.VName = channel.VName;
                item.IName = channel.IName;

                SmuPortScript smuPort = ScriptParameter.Take<SmuPortScript>(oldPorts, -1,
                    p => string.Equals(p.SmuDscrScript ?? p.SmuDscr.Name, channel.UnitIO, StringComparison.OrdinalIgnoreCase), null, Port.Sequence.Add)
                    ?? (SmuPortScript)Port.Sequence.Add(context, unit);
                smuPort.SmuDscr = unit;
                smuPort.SmuDscrScript = channel.UnitScript;
            }
        }

        // Sweep, bias and monitor names, then the time stamp and index columns.
        protected override void CollectDatumNames(IList<string> names)
        {
            base.CollectDatumNames(names);
            for (int i = 0; i < Monitor.Sequence.Count; ++i) {
                SmuIvMonitorSetup item = Monitor.Sequence[i] as SmuIvMonitorSetup;
                if (item != null) {
                    names.Add(item.VName);
                    names.Add(item.IName);
                }
            }
            names.Add(Monitor.TimeStampName);
            names.Add(Sweep.IndexName);
        }

        // The default table, then applied.
        private void SetDefaultChannels(bool withConstant)
        {
            Channels = ChannelUnitDefinition.CreateDefaultTable(withConstant);
            ApplyChannels();
        }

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
        public SmuSweepRangeScript() { }

        protected SmuSweepRangeScript(SmuSweepRangeScript x)
            : base(x)
        {
            StartScript = x.StartScript;
            StopScript = x.StopScript;
            ComplianceScript = x.ComplianceScript;
        }

        [XmlIgnore]
        public override IQualifiedDouble Start { get { return base.Start; } set { base.Start = value; StartScript = null; } }

        public string StartScript { get; set; }

        [XmlIgnore]
        public override IQualifiedDouble Stop { get { return base.Stop; } set { base.Stop = value; StopScript = null; } }

        public string StopScript { get; set; }

        [XmlIgnore]
        public override IQualifiedDouble Compliance { get { return base.Compliance; } set { base.Compliance = value; ComplianceScript = null; } }

        public string ComplianceScript { get; set; }

        public override object Clone()
        {
            return new SmuSweepRangeScript(this);
        }

        // Writes through base so the scripts stay.
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            if (StartScript != null) base.Start = context.EvaluateAsNumeric(StartScript);
            if (StopScript != null) base.Stop = context.EvaluateAsNumeric(StopScript);
            if (ComplianceScript != null) base.Compliance = context.EvaluateAsNumeric(ComplianceScript);
        }
    }
}
