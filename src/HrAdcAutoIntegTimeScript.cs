/*
 * Lets the automatic integration-time setup take its Coeff from a script string. Assigning Coeff
 * directly drops any script. Evaluate writes the evaluated number through base.Coeff, so the
 * script is kept, and then calls CommitSetting. A null script leaves the stored Coeff as it is.
 */
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    [XmlRoot("HrAdcAutoIntegTimeScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class HrAdcAutoIntegTimeScript : HrAdcAutoIntegTimeSetup, IHrAdcAutoIntegTimeScript
    {
        #region Private Fields

        private string coeffScript;
        #endregion

        #region Construction

        public HrAdcAutoIntegTimeScript()
        {
            coeffScript = null;
        }

        protected HrAdcAutoIntegTimeScript(HrAdcAutoIntegTimeScript x) : base(x)
        {
            // The copy keeps the script string, so a cloned setup evaluates the same expression.
            coeffScript = x.coeffScript;
        }
        #endregion

        #region IHrAdcAutoIntegTimeScript Members

        [XmlIgnore]
        public override IQualifiedDouble Coeff
        {
            get { return base.Coeff; }
            // Direct assignment means a fixed value, so the script is cleared and the next
            // Evaluate will not overwrite it.
            set { base.Coeff = value; coeffScript = null; }
        }

        public string CoeffScript
        {
            get { return coeffScript; }
            set { coeffScript = value; }
        }
        #endregion

        #region ICloneable Members (Overrides)

        public override object Clone()
        {
            return new HrAdcAutoIntegTimeScript(this);
        }
        #endregion

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            EvaluateCoeffScript(context);

            // Runs after the script is evaluated, so the committed setting includes the result; it
            // also runs when there is no script.
            CommitSetting();
        }

        void EvaluateCoeffScript(IScriptContext context)
        {
            if (coeffScript != null)
            {
                // Writing through base.Coeff skips the overriding setter, so coeffScript survives
                // and is evaluated again on the next Evaluate.
                try { base.Coeff = context.EvaluateAsNumeric(coeffScript); }
                catch (NonNumericScriptException) { throw; }
            }
        }
    }
}
