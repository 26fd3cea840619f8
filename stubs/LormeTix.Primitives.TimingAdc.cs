// Stand-in for the host application: LormeTix timing and A/D converter setups. Not the real host code.
using System;
using System.Globalization;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    internal static class TimingValues
    {
        // A time: not null, not NaN, not negative.
        public static IQualifiedDouble Time(IQualifiedDouble value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            if (double.IsNaN(value.Value) || value.Value < 0.0)
                throw new ArgumentOutOfRangeException("value", value.Value, "A time must not be negative.");
            return (IQualifiedDouble)value.Clone();
        }
    }

    // ---------- timing ----------

    // Hold time before the first step and delay time before each measurement. Defaults: 0 s, 0 s.
    public class IvSweepTimingSetup : ICloneable
    {
        private IQualifiedDouble holdTime;
        private IQualifiedDouble delayTime;

        protected IvSweepTimingSetup(ISetupContext context)
        {
            holdTime = new FullScaleQualifiedDouble(0.0);
            delayTime = new FullScaleQualifiedDouble(0.0);
        }

        protected IvSweepTimingSetup(IvSweepTimingSetup x)
        {
            holdTime = (IQualifiedDouble)x.holdTime.Clone();
            delayTime = (IQualifiedDouble)x.delayTime.Clone();
        }

        public virtual object Clone()
        {
            return new IvSweepTimingSetup(this);
        }

        [XmlIgnore]
        public virtual IQualifiedDouble HoldTime
        {
            get { return holdTime; }
            set { holdTime = TimingValues.Time(value); }
        }

        public double HoldTimeIO
        {
            get { return holdTime.Value; }
            set { holdTime = new FullScaleQualifiedDouble(value); }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble DelayTime
        {
            get { return delayTime; }
            set { delayTime = TimingValues.Time(value); }
        }

        public double DelayTimeIO
        {
            get { return delayTime.Value; }
            set { delayTime = new FullScaleQualifiedDouble(value); }
        }

        public virtual void Preset()
        {
            HoldTime = new FullScaleQualifiedDouble(0.0);
            DelayTime = new FullScaleQualifiedDouble(0.0);
        }
    }

    // List sweep timing: a hold time, a delay per point (table row 0) and a scalar delay. Defaults: 0 s, {0}, 0 s.
    public class IvListSweepTimingSetup : ICloneable
    {
        private IQualifiedDouble holdTime;
        private QualifiedDoubleTable delayTime;
        private IQualifiedDouble delayTimeSclr;

        protected IvListSweepTimingSetup(ISetupContext context)
        {
            holdTime = new FullScaleQualifiedDouble(0.0);
            delayTime = new QualifiedDoubleTable(new double[] { 0.0 }, new QualifiedDouble());
            delayTimeSclr = new FullScaleQualifiedDouble(0.0);
        }

        protected IvListSweepTimingSetup(IvListSweepTimingSetup x)
        {
            holdTime = (IQualifiedDouble)x.holdTime.Clone();
            delayTime = new QualifiedDoubleTable(x.delayTime[0], x.delayTime.Filler);
            delayTimeSclr = (IQualifiedDouble)x.delayTimeSclr.Clone();
        }

        public virtual object Clone()
        {
            return new IvListSweepTimingSetup(this);
        }

        [XmlIgnore]
        public virtual IQualifiedDouble HoldTime
        {
            get { return holdTime; }
            set { holdTime = TimingValues.Time(value); }
        }

        // Delay times, one a list point, in row 0.
        [XmlIgnore]
        public virtual QualifiedDoubleTable DelayTime
        {
            get { return delayTime; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                foreach (double d in value[0])
                    if (double.IsNaN(d) || d < 0.0)
                        throw new ArgumentOutOfRangeException("value", d, "A time must not be negative.");
                delayTime = value;
            }
        }

        [XmlIgnore]
        public virtual IQualifiedDouble DelayTimeSclr
        {
            get { return delayTimeSclr; }
            set { delayTimeSclr = TimingValues.Time(value); }
        }

        public virtual void Preset()
        {
            HoldTime = new FullScaleQualifiedDouble(0.0);
            DelayTime = new QualifiedDoubleTable(new double[] { 0.0 }, new QualifiedDouble());
            DelayTimeSclr = new FullScaleQualifiedDouble(0.0);
        }
    }

    // ---------- A/D converter coefficients ----------

    // A coefficient with its allowed range, which CommitSetting checks.
    public abstract class AdcCoefficientSetup : ICloneable
    {
        private readonly double defaultCoeff;
        private readonly double minimum;
        private readonly double maximum;
        private IQualifiedDouble coeff;

        protected AdcCoefficientSetup(double defaultCoeff, double minimum, double maximum)
        {
            this.defaultCoeff = defaultCoeff;
            this.minimum = minimum;
            this.maximum = maximum;
            coeff = new FullScaleQualifiedDouble(defaultCoeff);
        }

        protected AdcCoefficientSetup(AdcCoefficientSetup x)
        {
            defaultCoeff = x.defaultCoeff;
            minimum = x.minimum;
            maximum = x.maximum;
            coeff = (IQualifiedDouble)x.coeff.Clone();
        }

        public abstract object Clone();

        [XmlIgnore]
        public virtual IQualifiedDouble Coeff
        {
            get { return coeff; }
            set
            {
                if (value == null)
                    throw new ArgumentNullException("value");
                coeff = (IQualifiedDouble)value.Clone();
            }
        }

        public double CoeffIO
        {
            get { return coeff.Value; }
            set { coeff = new FullScaleQualifiedDouble(value); }
        }

        public virtual void Preset()
        {
            Coeff = new FullScaleQualifiedDouble(defaultCoeff);
        }

        // Checks the coefficient against the range.
        protected void CommitSetting()
        {
            double value = coeff.Value;
            if (double.IsNaN(value) || value < minimum || value > maximum)
                throw new ArgumentOutOfRangeException("Coeff", value,
                    string.Format(CultureInfo.InvariantCulture, "The coefficient must be from {0} to {1}.", minimum, maximum));
        }
    }

    // Integration time of the high resolution ADC.
    public abstract class HrAdcIntegTimeSetup : AdcCoefficientSetup, IHrAdcIntegTimeSetup
    {
        // Integration modes of the high resolution ADC.
        public static class IntegrationMode
        {
            public static readonly IDescriptor AUTO = new Descriptor("AUTO");
            public static readonly IDescriptor MANUAL = new Descriptor("MANUAL");
            public static readonly IDescriptor PLC = new Descriptor("PLC");

            private static readonly DescriptorSet set = new DescriptorSet(AUTO, MANUAL, PLC);

            public static IDescriptorSet Set
            {
                get { return set; }
            }

            public static IDescriptor FindInSet(string name)
            {
                return DescriptorFinder.Find(name, set);
            }
        }

        protected HrAdcIntegTimeSetup(double defaultCoeff, double minimum, double maximum)
            : base(defaultCoeff, minimum, maximum)
        {
        }

        protected HrAdcIntegTimeSetup(HrAdcIntegTimeSetup x)
            : base(x)
        {
        }
    }

    // AUTO mode: coefficient 1 to 127 (default 6).
    public class HrAdcAutoIntegTimeSetup : HrAdcIntegTimeSetup
    {
        public HrAdcAutoIntegTimeSetup()
            : base(6.0, 1.0, 127.0)
        {
        }

        protected HrAdcAutoIntegTimeSetup(HrAdcAutoIntegTimeSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new HrAdcAutoIntegTimeSetup(this);
        }
    }

    // MANUAL mode: coefficient 1 to 127 (default 1).
    public class HrAdcManualIntegTimeSetup : HrAdcIntegTimeSetup
    {
        public HrAdcManualIntegTimeSetup()
            : base(1.0, 1.0, 127.0)
        {
        }

        protected HrAdcManualIntegTimeSetup(HrAdcManualIntegTimeSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new HrAdcManualIntegTimeSetup(this);
        }
    }

    // PLC mode: power line cycles 1 to 100 (default 1).
    public class HrAdcPlcIntegTimeSetup : HrAdcIntegTimeSetup
    {
        public HrAdcPlcIntegTimeSetup()
            : base(1.0, 1.0, 100.0)
        {
        }

        protected HrAdcPlcIntegTimeSetup(HrAdcPlcIntegTimeSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new HrAdcPlcIntegTimeSetup(this);
        }
    }

    // Averaging of the high speed ADC, AUTO mode: 1 to 1023 samples (default 1).
    public class HsAdcAutoAveragingSetup : AdcCoefficientSetup
    {
        public HsAdcAutoAveragingSetup()
            : base(1.0, 1.0, 1023.0)
        {
        }

        protected HsAdcAutoAveragingSetup(HsAdcAutoAveragingSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new HsAdcAutoAveragingSetup(this);
        }
    }

    // MANUAL mode: 1 to 1023 samples (default 1).
    public class HsAdcManualAveragingSetup : AdcCoefficientSetup
    {
        public HsAdcManualAveragingSetup()
            : base(1.0, 1.0, 1023.0)
        {
        }

        protected HsAdcManualAveragingSetup(HsAdcManualAveragingSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new HsAdcManualAveragingSetup(this);
        }
    }

    // PLC mode: 1 to 100 power line cycles (default 1).
    public class HsAdcPlcAveragingSetup : AdcCoefficientSetup
    {
        public HsAdcPlcAveragingSetup()
            : base(1.0, 1.0, 100.0)
        {
        }

        protected HsAdcPlcAveragingSetup(HsAdcPlcAveragingSetup x)
            : base(x)
        {
        }

        public override object Clone()
        {
            return new HsAdcPlcAveragingSetup(this);
        }
    }

    // The high resolution ADC: the mode picks which integration time setup is in use. Defaults: AUTO, auto zero ON.
    public class HrAdcSetup : ICloneable
    {
        private HrAdcAutoIntegTimeSetup auto;
        private HrAdcManualIntegTimeSetup manual;
        private HrAdcPlcIntegTimeSetup plc;
        private IDescriptor mode;
        private IDescriptor autoZeroSwitch;

        protected HrAdcSetup(ISetupContext context, HrAdcAutoIntegTimeSetup auto, HrAdcManualIntegTimeSetup manual, HrAdcPlcIntegTimeSetup plc)
        {
            if (auto == null) throw new ArgumentNullException("auto");
            if (manual == null) throw new ArgumentNullException("manual");
            if (plc == null) throw new ArgumentNullException("plc");
            this.auto = auto;
            this.manual = manual;
            this.plc = plc;
            mode = HrAdcIntegTimeSetup.IntegrationMode.AUTO;
            autoZeroSwitch = Switch.ON;
        }

        protected HrAdcSetup(HrAdcSetup x)
        {
            auto = (HrAdcAutoIntegTimeSetup)x.auto.Clone();
            manual = (HrAdcManualIntegTimeSetup)x.manual.Clone();
            plc = (HrAdcPlcIntegTimeSetup)x.plc.Clone();
            mode = x.mode;
            autoZeroSwitch = x.autoZeroSwitch;
        }

        public virtual object Clone()
        {
            return new HrAdcSetup(this);
        }

        // AUTO, MANUAL or PLC; switching it switches IntegTime to that mode's setup.
        [XmlIgnore]
        public virtual IDescriptor Mode
        {
            get { return mode; }
            set { mode = SweepSeries.Member(value, HrAdcIntegTimeSetup.IntegrationMode.Set, "Integration mode"); }
        }

        public string ModeIO
        {
            get { return mode.Name; }
            set { mode = HrAdcIntegTimeSetup.IntegrationMode.FindInSet(value) ?? mode; }
        }

        [XmlIgnore]
        public IDescriptorSet Modes
        {
            get { return HrAdcIntegTimeSetup.IntegrationMode.Set; }
        }

        [XmlIgnore]
        public IDescriptor AutoZeroSwitch
        {
            get { return autoZeroSwitch; }
            set { autoZeroSwitch = SweepSeries.Member(value, Switch.Set, "Auto zero"); }
        }

        public string AutoZeroSwitchIO
        {
            get { return autoZeroSwitch.Name; }
            set { autoZeroSwitch = Switch.FindInSet(value) ?? autoZeroSwitch; }
        }

        // The setup of the current mode; setting one replaces that mode's setup and selects the mode.
        [XmlIgnore]
        public IHrAdcIntegTimeSetup IntegTime
        {
            get
            {
                if (HrAdcIntegTimeSetup.IntegrationMode.MANUAL.Equals(mode))
                    return manual;
                if (HrAdcIntegTimeSetup.IntegrationMode.PLC.Equals(mode))
                    return plc;
                return auto;
            }
            set
            {
                if (value is HrAdcAutoIntegTimeSetup) {
                    auto = (HrAdcAutoIntegTimeSetup)value;
                    mode = HrAdcIntegTimeSetup.IntegrationMode.AUTO;
                }
                else if (value is HrAdcManualIntegTimeSetup) {
                    manual = (HrAdcManualIntegTimeSetup)value;
                    mode = HrAdcIntegTimeSetup.IntegrationMode.MANUAL;
                }
                else if (value is HrAdcPlcIntegTimeSetup) {
                    plc = (HrAdcPlcIntegTimeSetup)value;
                    mode = HrAdcIntegTimeSetup.IntegrationMode.PLC;
                }
                else {
                    throw new ArgumentException("Not an integration time setup of the high resolution ADC.", "value");
                }
            }
        }

        [XmlIgnore]
        public HrAdcAutoIntegTimeSetup Auto
        {
            get { return auto; }
        }

        [XmlIgnore]
        public HrAdcManualIntegTimeSetup Manual
        {
            get { return manual; }
        }

        [XmlIgnore]
        public HrAdcPlcIntegTimeSetup Plc
        {
            get { return plc; }
        }

        public virtual HrAdcAutoIntegTimeSetup AutoIO
        {
            get { return auto; }
            set { if (value != null) auto = value; }
        }

        public virtual HrAdcManualIntegTimeSetup ManualIO
        {
            get { return manual; }
            set { if (value != null) manual = value; }
        }

        public virtual HrAdcPlcIntegTimeSetup PlcIO
        {
            get { return plc; }
            set { if (value != null) plc = value; }
        }

        public virtual void Preset()
        {
            Mode = HrAdcIntegTimeSetup.IntegrationMode.AUTO;
            AutoZeroSwitch = Switch.ON;
            auto.Preset();
            manual.Preset();
            plc.Preset();
        }
    }

    // Placeholder of an absent high resolution ADC.
    public class NullHrAdcSetup
    {
        public NullHrAdcSetup()
        {
        }
    }
}
