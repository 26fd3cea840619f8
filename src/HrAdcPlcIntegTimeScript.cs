/*
 * Keeps the Plc integration coefficient of the high-resolution A/D converter, either as a number
 * in the base setup or as script text awaiting evaluation. Setting Coeff clears the script, while
 * setting CoeffScript does not change the stored number. Evaluate turns a present script into the
 * base coefficient and then commits; without a script it only commits.
 */
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// Integration coefficient setup of A/D converter
    /// </summary>
    [XmlRoot("HrAdcPlcIntegTimeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class HrAdcPlcIntegTimeScript : HrAdcPlcIntegTimeSetup, IHrAdcPlcIntegTimeScript
    {
        /// <summary>
        /// Script text for the coefficient, or null when the number assigned through Coeff is the
        /// one to use.
        /// </summary>
        private string coeffScript;

        public HrAdcPlcIntegTimeScript()
        {
            this.coeffScript = null;
        }

        protected HrAdcPlcIntegTimeScript(HrAdcPlcIntegTimeScript x)
            : base(x)
        {
            this.coeffScript = x.coeffScript;
        }

        #region Scriptable properties

        // Coeff
        [XmlIgnore()]
        public override IQualifiedDouble Coeff
        {
            get {
                return base.Coeff;
            }
            set {
                base.Coeff = value;
                // Dropping the script here makes Evaluate keep the assigned number instead of
                // overwriting it.
                this.coeffScript = null;
            }
        }

        public string CoeffScript
        {
            get {
                return this.coeffScript;
            }
            set {
                this.coeffScript = value;
            }
        }

        #endregion

        public override object Clone()
        {
            return new HrAdcPlcIntegTimeScript(this);
        }

        public void Evaluate(IScriptContext  context)
        {
            Throw.ForNull(context);
            EvaluateCoeffScript(context);
            this.CommitSetting();
        }

        private void EvaluateCoeffScript(IScriptContext context)
        {
            if (this.coeffScript == null) {
                return;
            }
            try {
                // Assigned through base.Coeff so the override does not discard the script; the
                // script therefore stays and is recomputed on each Evaluate.
                base.Coeff = context.EvaluateAsNumeric(this.coeffScript);
            } catch (NonNumericScriptException) {
                throw;
            }
        }
    }
}
