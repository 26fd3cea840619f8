// Stand-in for the host application: SPA instrument primitives service interface (SMU descriptor base, ADC integration time, option errors). Not the real host code.
using System;
using System.Text;
using Agilent.B1500.DataModels;

namespace Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface
{
    // Base of every SMU descriptor: the names of the voltage and current data the SMU produces.
    public class SpaSmuDescriptor
    {
        private string iName;
        private string vName;

        protected SpaSmuDescriptor()
        {
            iName = string.Empty;
            vName = string.Empty;
        }

        protected SpaSmuDescriptor(SpaSmuDescriptor x)
        {
            iName = x.iName;
            vName = x.vName;
        }

        public string IName
        {
            get { return iName; }
            set { iName = value ?? string.Empty; }
        }

        public string VName
        {
            get { return vName; }
            set { vName = value ?? string.Empty; }
        }
    }

    // Integration time setup of the high resolution ADC: one coefficient.
    public interface IHrAdcIntegTimeSetup
    {
        IQualifiedDouble Coeff { get; set; }
    }

    // Power compliance outside the range an SMU accepts.
    public class SmuPwrCmpOutOfRangeException : Exception
    {
        public SmuPwrCmpOutOfRangeException(double value, double minimum, double maximum)
            : base(string.Format(System.Globalization.CultureInfo.InvariantCulture,
                "Power compliance {0} W is out of range ({1} W to {2} W, or OFF).", value, minimum, maximum))
        {
        }
    }

    // A text that names none of the allowed choices.
    public abstract class OutOfOptionsException : Exception
    {
        protected OutOfOptionsException(string what, string value, IDescriptorSet options)
            : base(FormatMessage(what, value, options))
        {
        }

        private static string FormatMessage(string what, string value, IDescriptorSet options)
        {
            StringBuilder names = new StringBuilder();
            for (int i = 0; options != null && i < options.Count; i++) {
                if (i > 0) names.Append(", ");
                names.Append(options[i].Name);
            }
            return string.Format("{0} '{1}' is not one of: {2}.", what, value, names);
        }
    }

    public class SmuSweepScaleOutOfOptionsException : OutOfOptionsException
    {
        public SmuSweepScaleOutOfOptionsException(string value, IDescriptorSet options)
            : base("Sweep scale", value, options)
        {
        }
    }

    public class HrAdcIntegModeOutOfOptionsException : OutOfOptionsException
    {
        public HrAdcIntegModeOutOfOptionsException(string value, IDescriptorSet options)
            : base("HR ADC integration mode", value, options)
        {
        }
    }

    public class SmuSweepStopConditionOutOfOptionsException : OutOfOptionsException
    {
        public SmuSweepStopConditionOutOfOptionsException(string value, IDescriptorSet options)
            : base("Sweep stop condition", value, options)
        {
        }
    }

    public class BiasRetentionOutOfOptionsException : OutOfOptionsException
    {
        public BiasRetentionOutOfOptionsException(string value, IDescriptorSet options)
            : base("Bias retention", value, options)
        {
        }
    }
}
