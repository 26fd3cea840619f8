// Stand-in for the host application: LormeTix I/V list sweep setups. Not the real host code.
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    // The source part of a list sweep: primary channels and the secondary list.
    public class IvListSweepSourceSetup : ICloneable
    {
        private PrimaryIvListSweepSetup primary;
        private SecondaryIvListSweepSetup secondary;
        private string indexName;

        public IvListSweepSourceSetup(PrimaryIvListSweepSetup primary, SecondaryIvListSweepSetup secondary)
        {
            Primary = primary;
            Secondary = secondary;
            indexName = string.Empty;
        }

        protected IvListSweepSourceSetup(IvListSweepSourceSetup x)
        {
            primary = (PrimaryIvListSweepSetup)x.primary.Clone();
            secondary = (SecondaryIvListSweepSetup)x.secondary.Clone();
            indexName = x.indexName;
        }

        [XmlIgnore]
        public PrimaryIvListSweepSetup Primary
        {
            get { return primary; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                primary = value;
            }
        }

        [XmlIgnore]
        public SecondaryIvListSweepSetup Secondary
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
            return new IvListSweepSourceSetup(this);
        }
    }

    // The primary list channels and the sweep control. Defaults: stop condition NONE, post output START, bias retention OFF.
    public abstract class PrimaryIvListSweepSetup : ICloneable
    {
        private readonly SmuIvListSweepSetupSequence sequence;
        private IDescriptor stopCondition;
        private IDescriptor postOutput;
        private IDescriptor biasRetention;

        protected PrimaryIvListSweepSetup(ISetupContext context, SmuIvListSweepSetupSequence sequence)
        {
            if (sequence == null)
                throw new ArgumentNullException("sequence");
            this.sequence = sequence;
            stopCondition = StopCriterion.NONE;
            postOutput = SweepPostOutput.START;
            biasRetention = Switch.OFF;
        }

        protected PrimaryIvListSweepSetup(PrimaryIvListSweepSetup x)
        {
            sequence = (SmuIvListSweepSetupSequence)x.sequence.Clone();
            stopCondition = x.stopCondition;
            postOutput = x.postOutput;
            biasRetention = x.biasRetention;
        }

        public abstract object Clone();

        // Points of the list: the longest source list of the channels (0 without channels).
        public int Count
        {
            get
            {
                int count = 0;
                for (int i = 0; i < sequence.Count; i++) {
                    double[] sources = sequence[i].Sweep.Sources;
                    if (sources != null && sources.Length > count)
                        count = sources.Length;
                }
                return count;
            }
        }

        [XmlIgnore]
        public SmuIvListSweepSetupSequence Sequence
        {
            get { return sequence; }
        }

        [XmlIgnore]
        public IDescriptorSet StopConditions
        {
            get { return StopCriterion.Set; }
        }

        [XmlIgnore]
        public virtual IDescriptor StopCondition
        {
            get { return stopCondition; }
            set { stopCondition = SweepSeries.Member(value, StopCriterion.Set, "Stop condition"); }
        }

        [XmlIgnore]
        public virtual IDescriptor PostOutput
        {
            get { return postOutput; }
            set { postOutput = SweepSeries.Member(value, SweepPostOutput.Set, "Post output"); }
        }

        // ON keeps the biases after the sweep.
        [XmlIgnore]
        public virtual IDescriptor BiasRetention
        {
            get { return biasRetention; }
            set { biasRetention = SweepSeries.Member(value, Switch.Set, "Bias retention"); }
        }

        // Restores the sweep control defaults (the channels stay).
        public virtual void Preset()
        {
            StopCondition = StopCriterion.NONE;
            PostOutput = SweepPostOutput.START;
            BiasRetention = Switch.OFF;
        }
    }

    // The channels of a list sweep.
    public abstract class SmuIvListSweepSetupSequence : SetupSequence
    {
        protected SmuIvListSweepSetupSequence()
        {
        }

        protected SmuIvListSweepSetupSequence(SmuIvListSweepSetupSequence x)
            : base(x)
        {
        }

        public SmuIvListSweepSetup this[int index]
        {
            get { return (SmuIvListSweepSetup)GetItem(index); }
        }

        public void Add(SmuIvListSweepSetup setup)
        {
            AddItem(setup);
        }

        public virtual SmuIvListSweepSetup[] SetupSequenceIO
        {
            get { return ItemsAs<SmuIvListSweepSetup>(); }
            set { ReplaceItems(value); }
        }
    }

    // One list sweep channel; packs itself at its index.
    public abstract class SmuIvListSweepSetup : IPackableItem, ICloneable
    {
        private SmuListSweepSetup sweep;

        protected SmuIvListSweepSetup()
            : this(new SmuListSweepSetup())
        {
        }

        protected SmuIvListSweepSetup(SmuListSweepSetup sweep)
        {
            Sweep = sweep;
        }

        protected SmuIvListSweepSetup(SmuIvListSweepSetup x)
        {
            sweep = (SmuListSweepSetup)x.sweep.Clone();
        }

        public abstract object Clone();

        [XmlIgnore]
        public SmuListSweepSetup Sweep
        {
            get { return sweep; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                sweep = value;
            }
        }

        public abstract void Pack(IParameterPack package, int index);

        public abstract void Unpack(IParameterPack package, int index);
    }

    // The source list of one SMU. Defaults: sources 0, 0.5, 1; compliance 0.1.
    public class SmuListSweepSetup : ICloneable
    {
        private SmuDescriptor smuDscr;
        private string datumName;
        private double[] sources;
        private IQualifiedDouble compliance;

        public SmuListSweepSetup()
        {
            smuDscr = SmuDescriptor.CreateVirtual();
            datumName = string.Empty;
            sources = new double[] { 0.0, 0.5, 1.0 };
            compliance = new FullScaleQualifiedDouble(0.1);
        }

        protected SmuListSweepSetup(SmuListSweepSetup x)
        {
            smuDscr = x.smuDscr.Duplicate();
            datumName = x.datumName;
            sources = (double[])x.sources.Clone();
            compliance = (IQualifiedDouble)x.compliance.Clone();
        }

        public virtual object Clone()
        {
            return new SmuListSweepSetup(this);
        }

        [XmlIgnore]
        public virtual SmuDescriptor SmuDscr
        {
            get { return smuDscr; }
            set { smuDscr = SweepSeries.Smu(value); }
        }

        public virtual string DatumName
        {
            get { return datumName; }
            set { datumName = value ?? string.Empty; }
        }

        // The source values, one a point (a copy is stored).
        [XmlIgnore]
        public virtual double[] Sources
        {
            get { return sources; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                sources = (double[])value.Clone();
            }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble Compliance
        {
            get { return compliance; }
            set { compliance = SweepSeries.Value(value, "value"); }
        }
    }

    public class SecondaryIvListSweepSetup : ICloneable
    {
        private SmuSecondaryListSweepSetup sweep;

        public SecondaryIvListSweepSetup()
            : this(new SmuSecondaryListSweepSetup())
        {
        }

        public SecondaryIvListSweepSetup(SmuSecondaryListSweepSetup sweep)
        {
            Sweep = sweep;
        }

        protected SecondaryIvListSweepSetup(SecondaryIvListSweepSetup x)
        {
            sweep = (SmuSecondaryListSweepSetup)x.sweep.Clone();
        }

        [XmlIgnore]
        public SmuSecondaryListSweepSetup Sweep
        {
            get { return sweep; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                sweep = value;
            }
        }

        public virtual object Clone()
        {
            return new SecondaryIvListSweepSetup(this);
        }
    }

    // The secondary list (VAR2): Sources[channel][step]. Defaults: disabled, one channel 0, 0.5, 1; compliance 0.1.
    public class SmuSecondaryListSweepSetup : ICloneable
    {
        private bool enabled;
        private string datumName;
        private SmuDescriptor smuDscr;
        private double[][] sources;
        private IQualifiedDouble compliance;

        public SmuSecondaryListSweepSetup()
        {
            Preset();
        }

        protected SmuSecondaryListSweepSetup(SmuSecondaryListSweepSetup x)
        {
            enabled = x.enabled;
            datumName = x.datumName;
            smuDscr = x.smuDscr.Duplicate();
            sources = CopyOf(x.sources);
            compliance = (IQualifiedDouble)x.compliance.Clone();
        }

        public virtual object Clone()
        {
            return new SmuSecondaryListSweepSetup(this);
        }

        public virtual bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public virtual string DatumName
        {
            get { return datumName; }
            set { datumName = value ?? string.Empty; }
        }

        [XmlIgnore]
        public virtual SmuDescriptor SmuDscr
        {
            get { return smuDscr; }
            set { smuDscr = SweepSeries.Smu(value); }
        }

        // Steps of the list (length of the first row).
        [XmlIgnore]
        public int Count
        {
            get { return sources.Length > 0 && sources[0] != null ? sources[0].Length : 0; }
        }

        // Source values, one row a channel (a copy is stored).
        [XmlIgnore]
        public virtual double[][] Sources
        {
            get { return sources; }
            set
            {
                if (value == null) throw new ArgumentNullException("value");
                sources = CopyOf(value);
            }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble Compliance
        {
            get { return compliance; }
            set { compliance = SweepSeries.Value(value, "value"); }
        }

        // Back to the defaults.
        public void Preset()
        {
            enabled = false;
            datumName = string.Empty;
            smuDscr = SmuDescriptor.CreateVirtual();
            sources = new double[][] { new double[] { 0.0, 0.5, 1.0 } };
            compliance = new FullScaleQualifiedDouble(0.1);
        }

        private static double[][] CopyOf(double[][] value)
        {
            double[][] copy = new double[value.Length][];
            for (int i = 0; i < value.Length; i++)
                copy[i] = value[i] == null ? new double[0] : (double[])value[i].Clone();
            return copy;
        }
    }
}
