// Stand-in for the host application: LormeTix bias, monitor and port setups of the channel units. Not the real host code.
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    // ---------- bias ----------

    // The constant-output units of a sweep function.
    public class IvSweepBiasSetup : ICloneable
    {
        private readonly BiasSetupSequence sequence;

        public IvSweepBiasSetup(BiasSetupSequence sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");
            this.sequence = sequence;
        }

        protected IvSweepBiasSetup(IvSweepBiasSetup x)
        {
            sequence = (BiasSetupSequence)x.sequence.Clone();
        }

        [XmlIgnore]
        public BiasSetupSequence Sequence
        {
            get { return sequence; }
        }

        public virtual object Clone()
        {
            return new IvSweepBiasSetup(this);
        }

        // Restores the default output values of every SMU bias.
        public virtual void Preset()
        {
            for (int i = 0; i < sequence.Count; i++) {
                SmuIvBiasSetup bias = sequence[i] as SmuIvBiasSetup;
                if (bias != null)
                    bias.Bias.Preset();
            }
        }
    }

    // One SMU forcing a constant output; Dependent when another part of the function drives it.
    public class SmuIvBiasSetup : ChannelUnitBiasSetup
    {
        // Which output the unit forces: SV/V voltage, SI/I current.
        public enum SetupSwitch
        {
            SV,
            SI,
            V = SV,
            I = SI,
        }

        private bool dependent;
        private SetupSwitch effective;
        private SmuBiasSetup bias;

        public SmuIvBiasSetup()
            : this(new NullSetupContext(), SmuDescriptor.CreateVirtual())
        {
        }

        public SmuIvBiasSetup(ISetupContext context, SmuDescriptor smu)
            : this(context, smu, new SmuBiasSetup())
        {
        }

        // The bias part is given (e.g. a scriptable one); its unit is set to smu.
        protected SmuIvBiasSetup(ISetupContext context, SmuDescriptor smu, SmuBiasSetup bias)
        {
            if (bias == null)
                throw new ArgumentNullException("bias");
            this.bias = bias;
            this.bias.SmuDscr = smu ?? SmuDescriptor.CreateVirtual();
            dependent = false;
            effective = SetupSwitch.SV;
        }

        protected SmuIvBiasSetup(SmuIvBiasSetup x)
        {
            dependent = x.dependent;
            effective = x.effective;
            bias = (SmuBiasSetup)x.bias.Clone();
        }

        public override object Clone()
        {
            return new SmuIvBiasSetup(this);
        }

        public virtual bool Dependent
        {
            get { return dependent; }
            set { dependent = value; }
        }

        public virtual SetupSwitch Effective
        {
            get { return effective; }
            set { effective = value; }
        }

        [XmlIgnore]
        public SmuBiasSetup Bias
        {
            get { return bias; }
        }

        public virtual SmuBiasSetup BiasIO
        {
            get { return bias; }
            set { if (value != null) bias = value; }
        }
    }

    // Output of a constant SMU. Defaults: source mode V, source 0, compliance 0.1.
    public class SmuBiasSetup : ICloneable
    {
        private SmuDescriptor smuDscr;
        private string datumName;
        private IDescriptor sourceMode;
        private IQualifiedDouble source;
        private IQualifiedDouble compliance;

        public SmuBiasSetup()
        {
            smuDscr = SmuDescriptor.CreateVirtual();
            datumName = string.Empty;
            sourceMode = BiasSourceMode.V;
            source = new FullScaleQualifiedDouble(0.0);
            compliance = new FullScaleQualifiedDouble(0.1);
        }

        protected SmuBiasSetup(SmuBiasSetup x)
        {
            smuDscr = x.smuDscr.Duplicate();
            datumName = x.datumName;
            sourceMode = x.sourceMode;
            source = (IQualifiedDouble)x.source.Clone();
            compliance = (IQualifiedDouble)x.compliance.Clone();
        }

        public virtual object Clone()
        {
            return new SmuBiasSetup(this);
        }

        [XmlIgnore]
        public virtual SmuDescriptor SmuDscr
        {
            get { return smuDscr; }
            set { smuDscr = SweepSeries.Smu(value); }
        }

        public string SmuDscrIO
        {
            get { return smuDscr.Name; }
            set { smuDscr = SmuDescriptor.FromName(value); }
        }

        public virtual string DatumName
        {
            get { return datumName; }
            set { datumName = value ?? string.Empty; }
        }

        // V, I or COMMON (BiasSourceMode).
        [XmlIgnore]
        public virtual IDescriptor SourceMode
        {
            get { return sourceMode; }
            set { sourceMode = SweepSeries.Member(value, BiasSourceMode.Set, "Source mode"); }
        }

        public string SourceModeIO
        {
            get { return sourceMode.Name; }
            set { sourceMode = BiasSourceMode.FindInSet(value) ?? sourceMode; }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble Source
        {
            get { return source; }
            set { source = SweepSeries.Value(value, "value"); }
        }

        public double SourceIO
        {
            get { return source.Value; }
            set { source = new FullScaleQualifiedDouble(value); }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble Compliance
        {
            get { return compliance; }
            set { compliance = SweepSeries.Value(value, "value"); }
        }

        public double ComplianceIO
        {
            get { return compliance.Value; }
            set { compliance = new FullScaleQualifiedDouble(value); }
        }

        // Restores source mode, source and compliance (unit and name stay).
        public virtual void Preset()
        {
            SourceMode = BiasSourceMode.V;
            Source = new FullScaleQualifiedDouble(0.0);
            Compliance = new FullScaleQualifiedDouble(0.1);
        }
    }

    // ---------- monitor ----------

    // The measuring units of a function and the name of the optional time stamp column.
    public abstract class SweepMonitorSetupBase : ICloneable
    {
        private readonly MonitorSetupSequence sequence;
        private string timeStampName;

        protected SweepMonitorSetupBase(MonitorSetupSequence sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");
            this.sequence = sequence;
            timeStampName = string.Empty;
        }

        protected SweepMonitorSetupBase(SweepMonitorSetupBase x)
        {
            sequence = (MonitorSetupSequence)x.sequence.Clone();
            timeStampName = x.timeStampName;
        }

        public abstract object Clone();

        [XmlIgnore]
        public MonitorSetupSequence Sequence
        {
            get { return sequence; }
        }

        // Empty when no time stamp column is produced.
        public string TimeStampName
        {
            get { return timeStampName; }
            set { timeStampName = value ?? string.Empty; }
        }
    }

    public class IvSweepMonitorSetup : SweepMonitorSetupBase
    {
        public IvSweepMonitorSetup(MonitorSetupSequence sequence)
            : base(sequence)
        {
        }

        protected IvSweepMonitorSetup(IvSweepMonitorSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new IvSweepMonitorSetup(this);
        }
    }

    public class IvListSweepMonitorSetup : SweepMonitorSetupBase
    {
        public IvListSweepMonitorSetup(MonitorSetupSequence sequence)
            : base(sequence)
        {
        }

        protected IvListSweepMonitorSetup(IvListSweepMonitorSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new IvListSweepMonitorSetup(this);
        }
    }

    public class MultiChannelIvSweepMonitorSetup : SweepMonitorSetupBase
    {
        public MultiChannelIvSweepMonitorSetup(MonitorSetupSequence sequence)
            : base(sequence)
        {
        }

        protected MultiChannelIvSweepMonitorSetup(MultiChannelIvSweepMonitorSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new MultiChannelIvSweepMonitorSetup(this);
        }
    }

    // One SMU measuring voltage and current into the named data columns (defaults from the SMU's names).
    public class SmuIvMonitorSetup : ChannelUnitMonitorSetup
    {
        private SmuDescriptor smuDscr;
        private string vName;
        private string iName;

        public SmuIvMonitorSetup()
            : this(new NullSetupContext(), SmuDescriptor.CreateVirtual())
        {
        }

        public SmuIvMonitorSetup(ISetupContext context, SmuDescriptor smu)
        {
            smuDscr = smu ?? SmuDescriptor.CreateVirtual();
            vName = smuDscr.VName;
            iName = smuDscr.IName;
        }

        protected SmuIvMonitorSetup(SmuIvMonitorSetup x)
        {
            smuDscr = x.smuDscr.Duplicate();
            vName = x.vName;
            iName = x.iName;
        }

        public override object Clone()
        {
            return new SmuIvMonitorSetup(this);
        }

        [XmlIgnore]
        public virtual SmuDescriptor SmuDscr
        {
            get { return smuDscr; }
            set { smuDscr = SweepSeries.Smu(value); }
        }

        public string SmuDscrIO
        {
            get { return smuDscr.Name; }
            set { smuDscr = SmuDescriptor.FromName(value); }
        }

        public virtual string VName
        {
            get { return vName; }
            set { vName = value ?? string.Empty; }
        }

        public virtual string IName
        {
            get { return iName; }
            set { iName = value ?? string.Empty; }
        }
    }

    // ---------- port ----------

    // Connection settings of one SMU. Defaults: output voltage comparison OFF, series resistor NONE, filter OFF.
    public abstract class SmuPortSetup : ChannelUnitPortSetup
    {
        // Series resistor choices.
        public static class Resistor
        {
            public static readonly IDescriptor NONE = new Descriptor("NONE");
            public static readonly IDescriptor R1MOHM = new Descriptor("1MOHM");

            private static readonly DescriptorSet set = new DescriptorSet(NONE, R1MOHM);

            public static IDescriptorSet Set
            {
                get { return set; }
            }

            public static IDescriptor FindInSet(string name)
            {
                return DescriptorFinder.Find(name, set);
            }
        }

        private SmuDescriptor smuDscr;
        private IQualifiedDouble outputVoltageComparison;
        private IDescriptor seriesResistor;
        private IDescriptor filter;

        protected SmuPortSetup(ISetupContext context, SmuDescriptor smuDscr)
        {
            this.smuDscr = smuDscr ?? SmuDescriptor.CreateVirtual();
            outputVoltageComparison = SetupIntrinsic.CreateOutputVoltageComparisonOff();
            seriesResistor = Resistor.NONE;
            filter = Switch.OFF;
        }

        protected SmuPortSetup(SmuPortSetup x)
        {
            smuDscr = x.smuDscr.Duplicate();
            outputVoltageComparison = (IQualifiedDouble)x.outputVoltageComparison.Clone();
            seriesResistor = x.seriesResistor;
            filter = x.filter;
        }

        [XmlIgnore]
        public virtual SmuDescriptor SmuDscr
        {
            get { return smuDscr; }
            set { smuDscr = SweepSeries.Smu(value); }
        }

        public string SmuDscrIO
        {
            get { return smuDscr.Name; }
            set { smuDscr = SmuDescriptor.FromName(value); }
        }

        // The SMU's data names travel with it (written after SmuDscrIO).
        public string SmuVNameIO
        {
            get { return smuDscr.VName; }
            set { smuDscr.VName = value; }
        }

        public string SmuINameIO
        {
            get { return smuDscr.IName; }
            set { smuDscr.IName = value; }
        }

        // OFF (null, OFF or +Infinity) or a voltage.
        [XmlIgnore]
        public virtual IQualifiedDouble OutputVoltageComparison
        {
            get { return outputVoltageComparison; }
            set
            {
                outputVoltageComparison = SwitchedOffValue.IsOff(value)
                    ? SetupIntrinsic.CreateOutputVoltageComparisonOff()
                    : (IQualifiedDouble)value.Clone();
            }
        }

        // +Infinity (XML "INF") stands for OFF.
        public double OutputVoltageComparisonIO
        {
            get { return outputVoltageComparison.Value; }
            set
            {
                outputVoltageComparison = double.IsPositiveInfinity(value)
                    ? SetupIntrinsic.CreateOutputVoltageComparisonOff()
                    : new FullScaleQualifiedDouble(value);
            }
        }

        [XmlIgnore]
        public IDescriptor SeriesResistor
        {
            get { return seriesResistor; }
            set { seriesResistor = SweepSeries.Member(value, Resistor.Set, "Series resistor"); }
        }

        public string SeriesResistorIO
        {
            get { return seriesResistor.Name; }
            set { seriesResistor = Resistor.FindInSet(value) ?? seriesResistor; }
        }

        // Output filter ON/OFF.
        [XmlIgnore]
        public IDescriptor Filter
        {
            get { return filter; }
            set { filter = SweepSeries.Member(value, Switch.Set, "Filter"); }
        }

        public string FilterIO
        {
            get { return filter.Name; }
            set { filter = Switch.FindInSet(value) ?? filter; }
        }
    }

    public abstract class SmuPortSetupProvider : ChannelUnitPortSetupProvider
    {
    }
}
