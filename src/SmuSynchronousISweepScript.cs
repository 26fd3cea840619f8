/*
 * Holds the four scriptable settings of a synchronous current sweep (offset, ratio, compliance,
 * power compliance) on top of the inherited setup, each either as a plain value or as a script
 * string. A null script means the inherited value is used as it is. Evaluate turns every present
 * script into a number and writes it to the base property, so the script stays attached. Pack and
 * Unpack carry both forms under the same four parameter keys. Only the script strings are exposed
 * to XML here, because the value overrides carry XmlIgnore.
 */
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
        /// <summary>
        /// Null means value mode; a non-null string is evaluated into the matching base value by
        /// Evaluate.
        /// </summary>
        string offsetScript;
        string ratioScript;
        string complianceScript;
        string powerComplianceScript;

        public SmuSynchronousISweepScript()
        {
        }

        /// <summary>
        /// Copies the four script strings; strings are immutable, so sharing them between the
        /// copies is harmless.
        /// </summary>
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
            // Assigning a value switches this setting back to value mode; Ratio, Compliance and
            // PowerCompliance follow the same rule.
            set { base.Offset = value; offsetScript = null; }
        }

        public string OffsetScript
        {
            get { return offsetScript; }
            // Setting a script leaves the stored Offset untouched until Evaluate overwrites it;
            // setting null returns to value mode.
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

        /// <summary>
        /// Goes through the copy constructor, so the clone keeps the scripts as well as the base
        /// settings.
        /// </summary>
        public override object Clone()
        {
            return new SmuSynchronousISweepScript(this);
        }

        /// <summary>
        /// Each script is evaluated into the base value, so the script stays for the next run.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            // Settings whose script is null are skipped, so their current values stay as they are.
            Throw.ForNull(context);
            if (offsetScript != null) {
                // This writes base.Offset directly rather than Offset, because the override's
                // setter would null offsetScript. The next Evaluate would then find no script and
                // keep the old number.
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
            // Both the script and the current value are handed over under index 0, with the same
            // keys that Unpack reads.
            ScriptParameter.Pack(package, "Measurement.Synchronous.Offset", 0, offsetScript, Offset);
            ScriptParameter.Pack(package, "Measurement.Synchronous.Ratio", 0, ratioScript, Ratio);
            ScriptParameter.Pack(package, "Measurement.Synchronous.Compliance", 0, complianceScript, Compliance);
            ScriptParameter.Pack(package, "Measurement.Synchronous.PowerCompliance", 0, powerComplianceScript, PowerCompliance);
        }

        /// <summary>
        /// A string parameter becomes the script, a number the value; a missing one leaves both.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            // The value callback goes through the public setter, so an unpacked number also clears
            // any script held before. The script callback sets only the script and keeps the
            // stored value.
            ScriptParameter.Unpack(package, "Measurement.Synchronous.Offset", 0, t => OffsetScript = t, v => Offset = v);
            ScriptParameter.Unpack(package, "Measurement.Synchronous.Ratio", 0, t => RatioScript = t, v => Ratio = v);
            ScriptParameter.Unpack(package, "Measurement.Synchronous.Compliance", 0, t => ComplianceScript = t, v => Compliance = v);
            ScriptParameter.Unpack(package, "Measurement.Synchronous.PowerCompliance", 0, t => PowerComplianceScript = t, v => PowerCompliance = v);
        }
    }
}
