// Stand-in for the host application: LormeTix measurement functions (bases of the I/V sweep functions). Not the real host code.
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Functions
{
    // A measurement the instrument runs; GetData names the data columns it produces.
    public abstract class MeasurementFunction : IMeasurementFunction, ICloneable
    {
        protected MeasurementFunction()
        {
        }

        protected MeasurementFunction(MeasurementFunction x)
        {
        }

        public abstract object Clone();

        // Restores the default values of the function's setups.
        public virtual void Preset(ISetupContext context)
        {
        }

        // A DatumDescriptorSet of the produced datum names (each once, empty names left out).
        public virtual object GetData()
        {
            List<string> names = new List<string>();
            CollectDatumNames(names);
            List<DatumDescriptor> data = new List<DatumDescriptor>();
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (string name in names)
                if (!string.IsNullOrEmpty(name) && seen.Add(name))
                    data.Add(new DatumDescriptor(name));
            return new DatumDescriptorSet(data.ToArray());
        }

        // Adds the names of the data this function produces, in column order.
        protected virtual void CollectDatumNames(IList<string> names)
        {
        }

        // Datum names of the SMU biases of a bias sequence.
        protected static void CollectBiasDatumNames(BiasSetupSequence biases, IList<string> names)
        {
            for (int i = 0; i < biases.Count; i++) {
                SmuIvBiasSetup bias = biases[i] as SmuIvBiasSetup;
                if (bias != null)
                    names.Add(bias.Bias.DatumName);
            }
        }
    }

    // Function of a staircase I/V sweep: the sweep sources and the constant biases.
    public abstract class IvSweepSetupFunctionBase : MeasurementFunction
    {
        protected IvSweepSetupFunctionBase(IvSweepSourceSetup sweep, IvSweepBiasSetup bias)
        {
            if (sweep == null)
                throw new ArgumentNullException("sweep");
            if (bias == null)
                throw new ArgumentNullException("bias");
            Sweep = sweep;
            Bias = bias;
        }

        protected IvSweepSetupFunctionBase(IvSweepSetupFunctionBase x)
            : base(x)
        {
            Sweep = (IvSweepSourceSetup)x.Sweep.Clone();
            Bias = (IvSweepBiasSetup)x.Bias.Clone();
        }

        [XmlIgnore]
        public IvSweepSourceSetup Sweep { get; protected set; }

        [XmlIgnore]
        public IvSweepBiasSetup Bias { get; protected set; }

        public override void Preset(ISetupContext context)
        {
            Sweep.Preset();
            Bias.Preset();
        }

        // Primary, synchronous (when enabled), secondary (when enabled), then the bias names.
        protected override void CollectDatumNames(IList<string> names)
        {
            SmuPrimarySweepSetup primary = Sweep.Primary.Sweep;
            names.Add(primary.DatumName);
            if (primary.Synchronous.Enabled)
                names.Add(primary.Synchronous.DatumName);
            if (Sweep.Secondary.Sweep.Enabled)
                names.Add(Sweep.Secondary.Sweep.DatumName);
            CollectBiasDatumNames(Bias.Sequence, names);
        }
    }

    // Function of a multi channel I/V sweep: several primary channels, a secondary sweep and the biases.
    public abstract class MultiChannelIvSweepSetupFunctionBase : MeasurementFunction
    {
        protected MultiChannelIvSweepSetupFunctionBase(MultiChannelIvSweepSourceSetup sweep, IvSweepBiasSetup bias)
        {
            if (sweep == null)
                throw new ArgumentNullException("sweep");
            if (bias == null)
                throw new ArgumentNullException("bias");
            Sweep = sweep;
            Bias = bias;
        }

        protected MultiChannelIvSweepSetupFunctionBase(MultiChannelIvSweepSetupFunctionBase x)
            : base(x)
        {
            Sweep = (MultiChannelIvSweepSourceSetup)x.Sweep.Clone();
            Bias = (IvSweepBiasSetup)x.Bias.Clone();
        }

        [XmlIgnore]
        public MultiChannelIvSweepSourceSetup Sweep { get; protected set; }

        [XmlIgnore]
        public IvSweepBiasSetup Bias { get; protected set; }

        public override void Preset(ISetupContext context)
        {
            Sweep.Preset();
            Bias.Preset();
        }

        // Each primary channel, the secondary (when enabled), then the bias names.
        protected override void CollectDatumNames(IList<string> names)
        {
            SmuIvSweepRangeSetupSequence channels = Sweep.Primary.Sequence;
            for (int i = 0; i < channels.Count; i++)
                names.Add(channels[i].Sweep.DatumName);
            if (Sweep.Secondary.Sweep.Enabled)
                names.Add(Sweep.Secondary.Sweep.DatumName);
            CollectBiasDatumNames(Bias.Sequence, names);
        }
    }
}
