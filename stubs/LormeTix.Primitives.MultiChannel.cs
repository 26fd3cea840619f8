// Stand-in for the host application: LormeTix multi channel I/V sweep, port and SPGU setups. Not the real host code.
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    // The source part of a multi channel sweep: the primary channels and the secondary sweep.
    public class MultiChannelIvSweepSourceSetup : ICloneable
    {
        private PrimaryMultiChannelIvSweepSetup primary;
        private SecondaryIvSweepSetup secondary;
        private string indexName;

        public MultiChannelIvSweepSourceSetup(PrimaryMultiChannelIvSweepSetup primary, SecondaryIvSweepSetup secondary)
        {
            Primary = primary;
            Secondary = secondary;
            indexName = string.Empty;
        }

        protected MultiChannelIvSweepSourceSetup(MultiChannelIvSweepSourceSetup x)
        {
            primary = (PrimaryMultiChannelIvSweepSetup)x.primary.Clone();
            secondary = (SecondaryIvSweepSetup)x.secondary.Clone();
            indexName = x.indexName;
        }

        [XmlIgnore]
        public PrimaryMultiChannelIvSweepSetup Primary
        {
            get { return primary; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                primary = value;
            }
        }

        [XmlIgnore]
        public SecondaryIvSweepSetup Secondary
        {
            get { return secondary; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                secondary = value;
            }
        }

        // Name of the optional sweep index column; empty when none.
        public string IndexName
        {
            get { return indexName; }
            set { indexName = value ?? string.Empty; }
        }

        public virtual object Clone()
        {
            return new MultiChannelIvSweepSourceSetup(this);
        }

        public virtual void Preset()
        {
            primary.Preset();
            secondary.Sweep.Preset();
        }
    }

    // Several SMUs sweeping together over the same number of steps. Defaults: SINGLE, LINEAR, 11 steps.
    public class PrimaryMultiChannelIvSweepSetup : ICloneable
    {
        private readonly SmuIvSweepRangeSetupSequence sequence;
        private IDescriptor locus;
        private IDescriptor scale;
        private IQualifiedDouble stepCount;

        public PrimaryMultiChannelIvSweepSetup()
            : this(new SmuIvSweepRangeSetupSequence())
        {
        }

        public PrimaryMultiChannelIvSweepSetup(SmuIvSweepRangeSetupSequence sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");
            this.sequence = sequence;
            locus = SweepMode.SINGLE;
            scale = SweepScale.LINEAR;
            stepCount = new IntegralQualifiedDouble(11.0);
        }

        protected PrimaryMultiChannelIvSweepSetup(PrimaryMultiChannelIvSweepSetup x)
        {
            sequence = (SmuIvSweepRangeSetupSequence)x.sequence.Clone();
            locus = x.locus;
            scale = x.scale;
            stepCount = (IQualifiedDouble)x.stepCount.Clone();
        }

        public virtual object Clone()
        {
            return new PrimaryMultiChannelIvSweepSetup(this);
        }

        [XmlIgnore]
        public SmuIvSweepRangeSetupSequence Sequence
        {
            get { return sequence; }
        }

        [XmlIgnore]
        public virtual IDescriptor Locus
        {
            get { return locus; }
            set { locus = SweepSeries.Member(value, SweepMode.Loci, "Sweep locus"); }
        }

        public string LocusIO
        {
            get { return locus.Name; }
            set { locus = SweepMode.FindInLoci(value) ?? locus; }
        }

        [XmlIgnore]
        public virtual IDescriptor Scale
        {
            get { return scale; }
            set { scale = SweepSeries.Member(value, SweepScale.Set, "Sweep scale"); }
        }

        public string ScaleIO
        {
            get { return scale.Name; }
            set { scale = SweepScale.FindInSet(value) ?? scale; }
        }

        // Steps of every channel (an integer of at least 1).
        [XmlIgnore]
        public virtual IQualifiedDouble StepCount
        {
            get { return stepCount; }
            set
            {
                IQualifiedDouble count = SweepSeries.Value(value, "value");
                double n = Math.Round(count.Value);
                if (double.IsNaN(n) || n < 1.0)
                    throw new ArgumentOutOfRangeException("value", count.Value, "The step count must be at least 1.");
                stepCount = new IntegralQualifiedDouble(n);
            }
        }

        public int StepCountIO
        {
            get { return SweepSeries.ToInt(stepCount); }
            set { stepCount = new IntegralQualifiedDouble(value); }
        }

        // Points measured: the step count, twice for a DOUBLE sweep.
        public int SampleCount
        {
            get
            {
                int n = SweepSeries.ToInt(stepCount);
                return SweepMode.DOUBLE.Equals(locus) ? 2 * n : n;
            }
        }

        public virtual void Preset()
        {
            Locus = SweepMode.SINGLE;
            Scale = SweepScale.LINEAR;
            StepCount = new IntegralQualifiedDouble(11.0);
            for (int i = 0; i < sequence.Count; i++)
                sequence[i].Sweep.Preset();
        }
    }

    public class SmuIvSweepRangeSetupSequence : SetupSequence
    {
        public SmuIvSweepRangeSetupSequence()
        {
        }

        protected SmuIvSweepRangeSetupSequence(SmuIvSweepRangeSetupSequence x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new SmuIvSweepRangeSetupSequence(this);
        }

        public SmuIvSweepRangeSetup this[int index]
        {
            get { return (SmuIvSweepRangeSetup)GetItem(index); }
        }

        public void Add(SmuIvSweepRangeSetup setup)
        {
            AddItem(setup);
        }

        public virtual SmuIvSweepRangeSetup[] SetupSequenceIO
        {
            get { return ItemsAs<SmuIvSweepRangeSetup>(); }
            set { ReplaceItems(value); }
        }
    }

    // One primary channel of a multi channel sweep.
    public class SmuIvSweepRangeSetup : ICloneable
    {
        // Which output the channel forces: V voltage, I current. (XML name kept apart from the bias switch.)
        [XmlType("SmuIvSweepRangeSetupSwitch")]
        public enum SetupSwitch
        {
            V,
            I,
        }

        private SmuSweepRangeSetup sweep;
        private SetupSwitch effective;

        public SmuIvSweepRangeSetup()
            : this(new SmuSweepRangeSetup())
        {
        }

        public SmuIvSweepRangeSetup(SmuSweepRangeSetup sweep)
        {
            Sweep = sweep;
            effective = SetupSwitch.V;
        }

        protected SmuIvSweepRangeSetup(SmuIvSweepRangeSetup x)
        {
            sweep = (SmuSweepRangeSetup)x.sweep.Clone();
            effective = x.effective;
        }

        public virtual object Clone()
        {
            return new SmuIvSweepRangeSetup(this);
        }

        public virtual SetupSwitch Effective
        {
            get { return effective; }
            set { effective = value; }
        }

        [XmlIgnore]
        public SmuSweepRangeSetup Sweep
        {
            get { return sweep; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                sweep = value;
            }
        }

        public virtual SmuSweepRangeSetup SweepIO
        {
            get { return sweep; }
            set { if (value != null) sweep = value; }
        }
    }

    // Start, stop and compliance of one channel. Defaults: 0 to 1, compliance 0.1, power compliance OFF.
    public class SmuSweepRangeSetup : ICloneable
    {
        private SmuDescriptor smuDscr;
        private string datumName;
        private IQualifiedDouble start;
        private IQualifiedDouble stop;
        private IQualifiedDouble compliance;
        private IQualifiedDouble powerCompliance;

        public SmuSweepRangeSetup()
        {
            smuDscr = SmuDescriptor.CreateVirtual();
            datumName = string.Empty;
            start = new FullScaleQualifiedDouble(0.0);
            stop = new FullScaleQualifiedDouble(1.0);
            compliance = new FullScaleQualifiedDouble(0.1);
            powerCompliance = new SwitchedOffValue();
        }

        protected SmuSweepRangeSetup(SmuSweepRangeSetup x)
        {
            smuDscr = x.smuDscr.Duplicate();
            datumName = x.datumName;
            start = (IQualifiedDouble)x.start.Clone();
            stop = (IQualifiedDouble)x.stop.Clone();
            compliance = (IQualifiedDouble)x.compliance.Clone();
            powerCompliance = (IQualifiedDouble)x.powerCompliance.Clone();
        }

        public virtual object Clone()
        {
            return new SmuSweepRangeSetup(this);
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

        [XmlIgnore]
        public virtual IQualifiedDouble Start
        {
            get { return start; }
            set { start = SweepSeries.Value(value, "value"); }
        }

        public double StartIO
        {
            get { return start.Value; }
            set { start = new FullScaleQualifiedDouble(value); }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble Stop
        {
            get { return stop; }
            set { stop = SweepSeries.Value(value, "value"); }
        }

        public double StopIO
        {
            get { return stop.Value; }
            set { stop = new FullScaleQualifiedDouble(value); }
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

        [XmlIgnore]
        public virtual IQualifiedDouble PowerCompliance
        {
            get { return powerCompliance; }
            set { powerCompliance = SweepSeries.PowerCompliance(value); }
        }

        public double PowerComplianceIO
        {
            get { return powerCompliance.Value; }
            set { powerCompliance = SweepSeries.PowerComplianceFromDouble(value); }
        }

        // Restores start, stop and compliances (unit and name stay).
        public virtual void Preset()
        {
            Start = new FullScaleQualifiedDouble(0.0);
            Stop = new FullScaleQualifiedDouble(1.0);
            Compliance = new FullScaleQualifiedDouble(0.1);
            PowerCompliance = new SwitchedOffValue();
        }
    }

    // The port setups of the channel units of a multi channel function.
    public abstract class MultiChannelPortSetup : ICloneable
    {
        private PortSetupSequence sequence;

        protected MultiChannelPortSetup(ISetupContext context, PortSetupSequence sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");
            this.sequence = sequence;
        }

        protected MultiChannelPortSetup(MultiChannelPortSetup x)
        {
            sequence = (PortSetupSequence)x.sequence.Clone();
        }

        public abstract object Clone();

        [XmlIgnore]
        public PortSetupSequence Sequence
        {
            get { return sequence; }
        }

        // Array view of the sequence; setting it builds a new sequence through CreateSequence (null empties it).
        public virtual ChannelUnitPortSetup[] SetupSequenceIO
        {
            get { return sequence.SetupSequenceIO; }
            set { sequence = CreateSequence(value ?? new ChannelUnitPortSetup[0]); }
        }

        protected abstract PortSetupSequence CreateSequence(ChannelUnitPortSetup[] setups);
    }

    // The SPGU (pulse generator) part of a multi channel function; no settings in this stand-in.
    public class MultiChannelSpguSetup : ICloneable
    {
        protected MultiChannelSpguSetup(ISetupContext context)
        {
        }

        protected MultiChannelSpguSetup(MultiChannelSpguSetup x)
        {
        }

        public virtual object Clone()
        {
            return new MultiChannelSpguSetup(this);
        }
    }
}
