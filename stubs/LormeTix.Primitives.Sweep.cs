// Stand-in for the host application: LormeTix I/V sweep setups (primary, synchronous, secondary). Not the real host code.
using System;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    // Step counts of linear and logarithmic series, and the checks every sweep shares.
    internal static class SweepSeries
    {
        public const double PowerComplianceMinimum = 0.001;
        public const double PowerComplianceMaximum = 20.0;

        // round(|stop-start|/|step|)+1; 1 when start equals stop; NaN when the step cannot reach stop.
        public static double LinearCount(double start, double stop, double step)
        {
            if (double.IsNaN(start) || double.IsNaN(stop) || double.IsNaN(step))
                return double.NaN;
            double span = Math.Abs(stop - start);
            if (span == 0.0)
                return 1.0;
            double width = Math.Abs(step);
            if (width == 0.0 || double.IsInfinity(width) || double.IsInfinity(span))
                return double.NaN;
            return Math.Round(span / width, MidpointRounding.AwayFromZero) + 1.0;
        }

        // round(decades * pointsPerDecade)+1; NaN when start and stop are not of the same sign.
        public static double LogCount(double start, double stop, int pointsPerDecade)
        {
            if (double.IsNaN(start) || double.IsNaN(stop) || start == 0.0 || stop == 0.0 || (start < 0.0) != (stop < 0.0))
                return double.NaN;
            double decades = Math.Abs(Math.Log10(stop / start));
            return Math.Round(decades * pointsPerDecade, MidpointRounding.AwayFromZero) + 1.0;
        }

        public static IQualifiedDouble ToCount(double count)
        {
            return double.IsNaN(count)
                ? new IntegralQualifiedDouble(double.NaN, new InvalidValidityQualifier())
                : new IntegralQualifiedDouble(count);
        }

        public static int ToInt(IQualifiedDouble count)
        {
            double value = count == null ? double.NaN : count.Value;
            return double.IsNaN(value) || double.IsInfinity(value) ? 0 : (int)value;
        }

        public static IQualifiedDouble Value(IQualifiedDouble value, string name)
        {
            if (value == null)
                throw new ArgumentNullException(name);
            return (IQualifiedDouble)value.Clone();
        }

        // OFF (null, OFF or +Infinity) or a value in the power compliance range.
        public static IQualifiedDouble PowerCompliance(IQualifiedDouble value)
        {
            if (SwitchedOffValue.IsOff(value))
                return new SwitchedOffValue();
            double v = value.Value;
            if (double.IsNaN(v) || v < PowerComplianceMinimum || v > PowerComplianceMaximum)
                throw new SmuPwrCmpOutOfRangeException(v, PowerComplianceMinimum, PowerComplianceMaximum);
            return (IQualifiedDouble)value.Clone();
        }

        public static IQualifiedDouble PowerComplianceFromDouble(double value)
        {
            return double.IsPositiveInfinity(value) ? (IQualifiedDouble)new SwitchedOffValue() : new FullScaleQualifiedDouble(value);
        }

        public static IDescriptor Member(IDescriptor value, IDescriptorSet set, string what)
        {
            IDescriptor found = value == null ? null : DescriptorFinder.Find(value.Name, set);
            if (found == null)
                throw new ArgumentException(string.Format("{0} '{1}' is not one of the allowed choices.", what, value), "value");
            return found;
        }

        public static SmuDescriptor Smu(SmuDescriptor value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            return value.Duplicate();
        }
    }

    // ---------- composite ----------

    // The source part of an I/V sweep: primary (VAR1) and secondary (VAR2) sweeps.
    public class IvSweepSourceSetup : ICloneable
    {
        private PrimaryIvSweepSetup primary;
        private SecondaryIvSweepSetup secondary;
        private string indexName;

        public IvSweepSourceSetup(PrimaryIvSweepSetup primary, SecondaryIvSweepSetup secondary)
        {
            Primary = primary;
            Secondary = secondary;
            indexName = string.Empty;
        }

        protected IvSweepSourceSetup(IvSweepSourceSetup x)
        {
            primary = (PrimaryIvSweepSetup)x.primary.Clone();
            secondary = (SecondaryIvSweepSetup)x.secondary.Clone();
            indexName = x.indexName;
        }

        [XmlIgnore]
        public PrimaryIvSweepSetup Primary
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
            return new IvSweepSourceSetup(this);
        }

        public virtual void Preset()
        {
            primary.Sweep.Preset();
            secondary.Sweep.Preset();
        }
    }

    // ---------- primary ----------

    public class PrimaryIvSweepSetup : ICloneable
    {
        // Which output the sweep forces: SV voltage, SI current.
        public enum SetupSwitch
        {
            SV,
            SI,
        }

        private SmuPrimarySweepSetup sweep;
        private SetupSwitch effective;

        public PrimaryIvSweepSetup(SmuPrimarySweepSetup sweep)
        {
            Sweep = sweep;
            effective = SetupSwitch.SV;
        }

        protected PrimaryIvSweepSetup(PrimaryIvSweepSetup x)
        {
            sweep = (SmuPrimarySweepSetup)x.sweep.Clone();
            effective = x.effective;
        }

        public SetupSwitch Effective
        {
            get { return effective; }
            set { effective = value; }
        }

        [XmlIgnore]
        public SmuPrimarySweepSetup Sweep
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
            return new PrimaryIvSweepSetup(this);
        }
    }

    // The staircase sweep of one SMU. Defaults: SINGLE, LINEAR, 0 to 1 step 0.1, compliance 0.1, power compliance OFF.
    public abstract class SmuPrimarySweepSetup : ICloneable
    {
        private SmuDescriptor smuDscr;
        private string datumName;
        private IDescriptor locus;
        private IDescriptor scale;
        private IQualifiedDouble start;
        private IQualifiedDouble stop;
        private IQualifiedDouble stepWidth;
        private IQualifiedDouble compliance;
        private IQualifiedDouble powerCompliance;
        private SmuSynchronousSweepSetup synchronous;

        protected SmuPrimarySweepSetup(ISetupContext context, SmuDescriptor smuDscr, SmuSynchronousSweepSetup synchronous)
        {
            if (synchronous == null)
                throw new ArgumentNullException("synchronous");
            this.smuDscr = smuDscr ?? SmuDescriptor.CreateVirtual();
            this.synchronous = synchronous;
            datumName = string.Empty;
            locus = SweepMode.SINGLE;
            scale = SweepScale.LINEAR;
            start = new FullScaleQualifiedDouble(0.0);
            stop = new FullScaleQualifiedDouble(1.0);
            stepWidth = new FullScaleQualifiedDouble(0.1);
            compliance = new FullScaleQualifiedDouble(0.1);
            powerCompliance = new SwitchedOffValue();
        }

        protected SmuPrimarySweepSetup(SmuPrimarySweepSetup x)
        {
            smuDscr = x.smuDscr.Duplicate();
            datumName = x.datumName;
            locus = x.locus;
            scale = x.scale;
            start = (IQualifiedDouble)x.start.Clone();
            stop = (IQualifiedDouble)x.stop.Clone();
            stepWidth = (IQualifiedDouble)x.stepWidth.Clone();
            compliance = (IQualifiedDouble)x.compliance.Clone();
            powerCompliance = (IQualifiedDouble)x.powerCompliance.Clone();
            synchronous = (SmuSynchronousSweepSetup)x.synchronous.Clone();
        }

        public abstract object Clone();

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
        public SmuSynchronousSweepSetup Synchronous
        {
            get { return synchronous; }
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

        // The linear step width; a log scale keeps it for a later switch back to LINEAR.
        [XmlIgnore]
        public virtual IQualifiedDouble StepWidth
        {
            get { return stepWidth; }
            set { FixStepWidth(value); }
        }

        public double StepWidthIO
        {
            get { return stepWidth.Value; }
            set { stepWidth = new FullScaleQualifiedDouble(value); }
        }

        // Points of one sweep direction: linear round(|stop-start|/step)+1, log round(decades*points)+1.
        [XmlIgnore]
        public virtual IQualifiedDouble StepCount
        {
            get { return SweepSeries.ToCount(CountSteps()); }
        }

        // Points measured: the step count, twice for a DOUBLE sweep (0 when it cannot be computed).
        public int SampleCount
        {
            get
            {
                double count = CountSteps();
                int n = double.IsNaN(count) ? 0 : (int)count;
                return SweepMode.DOUBLE.Equals(locus) ? 2 * n : n;
            }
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

        // OFF (ToString "OFF", Value +Infinity) or 0.001 to 20 W; other values throw SmuPwrCmpOutOfRangeException.
        [XmlIgnore]
        public virtual IQualifiedDouble PowerCompliance
        {
            get { return powerCompliance; }
            set { powerCompliance = SweepSeries.PowerCompliance(value); }
        }

        // +Infinity (XML "INF") stands for OFF.
        public double PowerComplianceIO
        {
            get { return powerCompliance.Value; }
            set { powerCompliance = SweepSeries.PowerComplianceFromDouble(value); }
        }

        // Restores the default sweep values through the (overridable) properties.
        public virtual void Preset()
        {
            Locus = SweepMode.SINGLE;
            Scale = SweepScale.LINEAR;
            Start = new FullScaleQualifiedDouble(0.0);
            Stop = new FullScaleQualifiedDouble(1.0);
            StepWidth = new FullScaleQualifiedDouble(0.1);
            Compliance = new FullScaleQualifiedDouble(0.1);
            PowerCompliance = new SwitchedOffValue();
            synchronous.Preset();
        }

        // Sets the linear step width (its magnitude); the step count follows from start, stop and step.
        protected void FixStepWidth(IQualifiedDouble width)
        {
            if (width == null)
                throw new ArgumentNullException("width");
            double w = Math.Abs(width.Value);
            if (double.IsNaN(w) || double.IsInfinity(w))
                throw new ArgumentOutOfRangeException("width", width.Value, "The step width must be a finite number.");
            stepWidth = new FullScaleQualifiedDouble(w);
        }

        // The step width of the linear series, whatever the scale.
        protected IQualifiedDouble CalcStepWidthForLinearSeries()
        {
            return (IQualifiedDouble)stepWidth.Clone();
        }

        // Stores the step width of the linear series as given, without checks.
        protected void SetStepWidthForLinearSeries(IQualifiedDouble width)
        {
            if (width == null)
                throw new ArgumentNullException("width");
            stepWidth = (IQualifiedDouble)width.Clone();
        }

        protected void ReplaceSynchronous(SmuSynchronousSweepSetup value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            synchronous = value;
        }

        private double CountSteps()
        {
            int points = SweepScale.PointsPerDecade(scale);
            return points == 0
                ? SweepSeries.LinearCount(start.Value, stop.Value, stepWidth.Value)
                : SweepSeries.LogCount(start.Value, stop.Value, points);
        }
    }

    // The primary sweep as the LormeTix instrument model offers it.
    public class SmuPrimaryISweepSetup : SmuPrimarySweepSetup
    {
        protected static readonly IQualifiedDouble[] typicalLinearStepWidths = new IQualifiedDouble[] {
            new FullScaleQualifiedDouble(0.001),
            new FullScaleQualifiedDouble(0.01),
            new FullScaleQualifiedDouble(0.1),
            new FullScaleQualifiedDouble(1.0),
        };

        protected SmuPrimaryISweepSetup(ISetupContext context, SmuDescriptor smuDscr, SmuSynchronousISweepSetup synchronous)
            : base(context, smuDscr, synchronous)
        {
        }

        protected SmuPrimaryISweepSetup(SmuPrimaryISweepSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new SmuPrimaryISweepSetup(this);
        }

        [XmlIgnore]
        public IDescriptorSet Scales
        {
            get { return SweepScale.Set; }
        }

        // Step widths offered: the typical ones for LINEAR; the current width for a log scale.
        [XmlIgnore]
        public virtual IQualifiedDouble[] StepWidths
        {
            get
            {
                if (SweepScale.PointsPerDecade(base.Scale) == 0)
                    return (IQualifiedDouble[])typicalLinearStepWidths.Clone();
                return new IQualifiedDouble[] { CalcStepWidthForLinearSeries() };
            }
        }

        // True when a power compliance (not OFF) is set.
        public virtual bool PowerCompliant
        {
            get { return !SwitchedOffValue.IsOff(base.PowerCompliance); }
        }

        public virtual SmuSynchronousISweepSetup SynchronousIO
        {
            get { return (SmuSynchronousISweepSetup)base.Synchronous; }
            set { ReplaceSynchronous(value); }
        }

        // "OFF" or a number in the power compliance range; anything else throws ArgumentException.
        protected IQualifiedDouble ParseAsPowerCompliance(string text)
        {
            IQualifiedDouble value = SwitchedOffValue.Parse(text);
            try {
                return SweepSeries.PowerCompliance(value);
            }
            catch (SmuPwrCmpOutOfRangeException e) {
                throw new ArgumentException(e.Message, "text", e);
            }
        }
    }

    // ---------- synchronous ----------

    // The sweep that follows the primary one (VAR1'): offset + ratio * primary. Disabled by default.
    public abstract class SmuSynchronousSweepSetup : ICloneable
    {
        private bool enabled;
        private string datumName;
        private SmuDescriptor smuDscr;
        private IQualifiedDouble offset;
        private IQualifiedDouble ratio;
        private IQualifiedDouble compliance;
        private IQualifiedDouble powerCompliance;

        protected SmuSynchronousSweepSetup()
        {
            enabled = false;
            datumName = string.Empty;
            smuDscr = SmuDescriptor.CreateVirtual();
            offset = new FullScaleQualifiedDouble(0.0);
            ratio = new FullScaleQualifiedDouble(1.0);
            compliance = new FullScaleQualifiedDouble(0.1);
            powerCompliance = new SwitchedOffValue();
        }

        protected SmuSynchronousSweepSetup(SmuSynchronousSweepSetup x)
        {
            enabled = x.enabled;
            datumName = x.datumName;
            smuDscr = x.smuDscr.Duplicate();
            offset = (IQualifiedDouble)x.offset.Clone();
            ratio = (IQualifiedDouble)x.ratio.Clone();
            compliance = (IQualifiedDouble)x.compliance.Clone();
            powerCompliance = (IQualifiedDouble)x.powerCompliance.Clone();
        }

        public abstract object Clone();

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

        public string SmuDscrIO
        {
            get { return smuDscr.Name; }
            set { smuDscr = SmuDescriptor.FromName(value); }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble Offset
        {
            get { return offset; }
            set { offset = SweepSeries.Value(value, "value"); }
        }

        public double OffsetIO
        {
            get { return offset.Value; }
            set { offset = new FullScaleQualifiedDouble(value); }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble Ratio
        {
            get { return ratio; }
            set { ratio = SweepSeries.Value(value, "value"); }
        }

        public double RatioIO
        {
            get { return ratio.Value; }
            set { ratio = new FullScaleQualifiedDouble(value); }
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

        // Restores the default values (the enabled flag and the unit stay).
        public virtual void Preset()
        {
            Offset = new FullScaleQualifiedDouble(0.0);
            Ratio = new FullScaleQualifiedDouble(1.0);
            Compliance = new FullScaleQualifiedDouble(0.1);
            PowerCompliance = new SwitchedOffValue();
        }
    }

    public class SmuSynchronousISweepSetup : SmuSynchronousSweepSetup
    {
        public SmuSynchronousISweepSetup()
        {
        }

        protected SmuSynchronousISweepSetup(SmuSynchronousISweepSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new SmuSynchronousISweepSetup(this);
        }
    }

    // ---------- secondary ----------

    public class SecondaryIvSweepSetup : ICloneable
    {
        // Which output the sweep forces: SV/V voltage, SI/I current.
        public enum SetupSwitch
        {
            SV,
            SI,
            V = SV,
            I = SI,
        }

        private SmuSecondarySweepSetup sweep;
        private SetupSwitch effective;

        public SecondaryIvSweepSetup()
            : this(new SmuSecondarySweepSetup())
        {
        }

        public SecondaryIvSweepSetup(SmuSecondarySweepSetup sweep)
        {
            Sweep = sweep;
            effective = SetupSwitch.SV;
        }

        protected SecondaryIvSweepSetup(SecondaryIvSweepSetup x)
        {
            sweep = (SmuSecondarySweepSetup)x.sweep.Clone();
            effective = x.effective;
        }

        public SetupSwitch Effective
        {
            get { return effective; }
            set { effective = value; }
        }

        [XmlIgnore]
        public SmuSecondarySweepSetup Sweep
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
            return new SecondaryIvSweepSetup(this);
        }
    }

    // The linear outer sweep (VAR2). Defaults: disabled, 0 to 1 step 0.5 (3 steps), compliance 0.1, power compliance OFF.
    public class SmuSecondarySweepSetup : ICloneable
    {
        private bool enabled;
        private string datumName;
        private SmuDescriptor smuDscr;
        private IQualifiedDouble start;
        private IQualifiedDouble stop;
        private IQualifiedDouble stepWidth;
        private IQualifiedDouble compliance;
        private IQualifiedDouble powerCompliance;

        public SmuSecondarySweepSetup()
        {
            enabled = false;
            datumName = string.Empty;
            smuDscr = SmuDescriptor.CreateVirtual();
            start = new FullScaleQualifiedDouble(0.0);
            stop = new FullScaleQualifiedDouble(1.0);
            stepWidth = new FullScaleQualifiedDouble(0.5);
            compliance = new FullScaleQualifiedDouble(0.1);
            powerCompliance = new SwitchedOffValue();
        }

        protected SmuSecondarySweepSetup(SmuSecondarySweepSetup x)
        {
            enabled = x.enabled;
            datumName = x.datumName;
            smuDscr = x.smuDscr.Duplicate();
            start = (IQualifiedDouble)x.start.Clone();
            stop = (IQualifiedDouble)x.stop.Clone();
            stepWidth = (IQualifiedDouble)x.stepWidth.Clone();
            compliance = (IQualifiedDouble)x.compliance.Clone();
            powerCompliance = (IQualifiedDouble)x.powerCompliance.Clone();
        }

        public virtual object Clone()
        {
            return new SmuSecondarySweepSetup(this);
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

        public string SmuDscrIO
        {
            get { return smuDscr.Name; }
            set { smuDscr = SmuDescriptor.FromName(value); }
        }

        // Number of steps (0 when it cannot be computed).
        [XmlIgnore]
        public int Count
        {
            get { return SweepSeries.ToInt(StepCount); }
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

        // The magnitude of the step is kept; the width read has the sign of stop - start.
        [XmlIgnore]
        public virtual IQualifiedDouble StepWidth
        {
            get
            {
                if (stop.Value < start.Value)
                    return new FullScaleQualifiedDouble(-stepWidth.Value);
                return stepWidth;
            }
            set
            {
                IQualifiedDouble width = SweepSeries.Value(value, "value");
                stepWidth = new FullScaleQualifiedDouble(Math.Abs(width.Value));
            }
        }

        public double StepWidthIO
        {
            get { return stepWidth.Value; }
            set { stepWidth = new FullScaleQualifiedDouble(value); }
        }

        // round(|stop-start|/step)+1.
        [XmlIgnore]
        public virtual IQualifiedDouble StepCount
        {
            get { return SweepSeries.ToCount(SweepSeries.LinearCount(start.Value, stop.Value, stepWidth.Value)); }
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

        // Restores the default values (enabled flag, unit and name stay).
        public virtual void Preset()
        {
            Start = new FullScaleQualifiedDouble(0.0);
            Stop = new FullScaleQualifiedDouble(1.0);
            StepWidth = new FullScaleQualifiedDouble(0.5);
            Compliance = new FullScaleQualifiedDouble(0.1);
            PowerCompliance = new SwitchedOffValue();
        }
    }
}
