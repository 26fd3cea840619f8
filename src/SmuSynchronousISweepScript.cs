using System;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// Synchronous sweep (VAR1') of SmuPrimaryISweepScript. Offset, ratio, compliance and power
    /// compliance can each be a value or a script; assigning a value clears its script.
    /// </summary>
    [XmlRoot(ElementName = "SmuSynchronousISweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class SmuSynchronousISweepScript : SmuSynchronousISweepSetup, ISmuSynchronousISweepScript, IScript
    {
        string offsetScript;
        string ratioScript;
        string complianceScript;
        string powerComplianceScript;

        public SmuSynchronousISweepScript()
        {
        }

        protected SmuSynchronousISweepScript(SmuSynchronousISweepScript x)
            : base(x)
        {
            offsetScript = x.offsetScript;
            ratioScript = x.ratioScript;
            complianceScript = x.complianceScript;
            powerComplianceScript = x.powerComplianceScript;
        }

        [XmlIgnore]
        public override IQualifiedDouble Offset
        {
            get { return base.Offset; }
            set { base.Offset = value; offsetScript = null; }
        }

        public string OffsetScript
        {
            get { return offsetScript; }
            set { offsetScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble Ratio
        {
            get { return base.Ratio; }
            set { base.Ratio = value; ratioScript = null; }
        }

        public string RatioScript
        {
            get { return ratioScript; }
            set { ratioScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble Compliance
        {
            get { return base.Compliance; }
            set { base.Compliance = value; complianceScript = null; }
        }

        public string ComplianceScript
        {
            get { return complianceScript; }
            set { complianceScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble PowerCompliance
        {
            get { return base.PowerCompliance; }
            set { base.PowerCompliance = value; powerComplianceScript = null; }
        }

        public string PowerComplianceScript
        {
            get { return powerComplianceScript; }
            set { powerComplianceScript = value; }
        }

        public override object Clone()
        {
            return new SmuSynchronousISweepScript(this);
        }

        /// <summary>
        /// Each script is evaluated into the base value, so the script stays for the next run.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            if (offsetScript != null) {
                base.Offset = context.EvaluateAsNumeric(offsetScript);
            }
            if (ratioScript != null) {
                base.Ratio = context.EvaluateAsNumeric(ratioScript);
            }
            if (complianceScript != null) {
                base.Compliance = context.EvaluateAsNumeric(complianceScript);
            }
            if (powerComplianceScript != null) {
                base.PowerCompliance = context.EvaluateAsNumeric(powerComplianceScript);
            }
        }

        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            Pack(package, "Measurement.Synchronous.Offset", offsetScript, Offset);
            Pack(package, "Measurement.Synchronous.Ratio", ratioScript, Ratio);
            Pack(package, "Measurement.Synchronous.Compliance", complianceScript, Compliance);
            Pack(package, "Measurement.Synchronous.PowerCompliance", powerComplianceScript, PowerCompliance);
        }

        /// <summary>
        /// A string parameter becomes the script, a number the value; a missing one leaves both.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            string script;
            double value;
            if (Unpack(package, "Measurement.Synchronous.Offset", out script, out value)) {
                if (script != null) OffsetScript = script; else Offset = new FullScaleQualifiedDouble(value);
            }
            if (Unpack(package, "Measurement.Synchronous.Ratio", out script, out value)) {
                if (script != null) RatioScript = script; else Ratio = new FullScaleQualifiedDouble(value);
            }
            if (Unpack(package, "Measurement.Synchronous.Compliance", out script, out value)) {
                if (script != null) ComplianceScript = script; else Compliance = new FullScaleQualifiedDouble(value);
            }
            if (Unpack(package, "Measurement.Synchronous.PowerCompliance", out script, out value)) {
                if (script != null) PowerComplianceScript = script; else PowerCompliance = new FullScaleQualifiedDouble(value);
            }
        }

        private static void Pack(IParameterPack package, string name, string script, IQualifiedDouble value)
        {
            if (script != null) {
                package.AddParameter(name, 0, script);
            } else {
                package.AddParameter(name, 0, value.Value);
            }
        }

        private static bool Unpack(IParameterPack package, string name, out string script, out double value)
        {
            Parameter parameter = package.Parameters[name];
            script = null;
            value = 0.0;
            if (parameter == null) {
                return false;
            }
            parameter.GetValue(out script);
            parameter.GetValue(out value);
            return true;
        }
    }
}
