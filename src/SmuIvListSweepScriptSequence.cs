/*
 * Scriptable list sweeps: a sequence type that clones to its own type, and a per-channel source
 * list whose sources and compliance each hold either a value or a script. Evaluate turns the
 * scripts into values. Pack writes each setting as script text or as a value, and Unpack decides
 * by parsing the text, so a script can pass through a parameter pack and come back as a script.
 * Keys are shared with the primary sweep keys and indexed by channel position.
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
    /// Source sequence of PrimaryIvListSweepScript: one scriptable source list per VAR1 channel.
    /// </summary>
    public class SmuIvListSweepScriptSequence : SmuIvListSweepSetupSequence, ISmuIvListSweepScriptSequence
    {
        public SmuIvListSweepScriptSequence()
        {
        }

        protected SmuIvListSweepScriptSequence(SmuIvListSweepScriptSequence x)
            : base(x)
        {
        }

        public override object Clone()
        {
            // Returns the derived type, so a cloned sequence stays scriptable.
            return new SmuIvListSweepScriptSequence(this);
        }
    }

    /// <summary>
    /// Source list of one channel whose sources and compliance can each be a value or a script.
    /// The sources are packed as comma-separated numbers, so text that is no such list is a script.
    /// </summary>
    public class SmuIvListSweepScript : SmuIvListSweepSetup, IScript
    {
        /// <summary>
        /// A null script means the current sources or compliance value is in use.
        /// </summary>
        private string sourcesScript;
        private string complianceScript;

        public SmuIvListSweepScript()
        {
        }

        protected SmuIvListSweepScript(SmuIvListSweepScript x)
            : base(x)
        {
            sourcesScript = x.sourcesScript;
            complianceScript = x.complianceScript;
        }

        /// <summary>
        /// Setting a script leaves the current source list until Evaluate runs. The compliance
        /// script has no public property and is set only by Unpack.
        /// </summary>
        public string SourcesScript
        {
            get { return sourcesScript; }
            set { sourcesScript = value; }
        }

        public override object Clone()
        {
            return new SmuIvListSweepScript(this);
        }

        /// <summary>
        /// The first vector of the sources script becomes the source list.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            if (sourcesScript != null) {
                // Only the first vector of the result is used.
                IQualifiedDouble[] vector = context.EvaluateAsNumericVector(sourcesScript)[0];
                double[] sources = new double[vector.Length];
                for (int i = 0; i < sources.Length; ++i) {
                    // Units and qualifiers are dropped and only each number is kept; a vector of
                    // three entries gives three sources.
                    sources[i] = vector[i].Value;
                }
                // The script is kept, so evaluating again recomputes the list.
                Sweep.Sources = sources;
            }
            if (complianceScript != null) {
                // Unlike the sources, the compliance keeps the full qualified value.
                Sweep.Compliance = context.EvaluateAsNumeric(complianceScript);
            }
        }

        public override void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            package.AddParameter("Measurement.Primary.Sources", index, sourcesScript ?? ScriptParameter.FormatList(Sweep.Sources));
            ScriptParameter.Pack(package, "Measurement.Primary.Compliance", index, complianceScript, Sweep.Compliance);
        }

        public override void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            // A missing parameter leaves both the sources and the script unchanged.
            Parameter parameter = package.Parameters["Measurement.Primary.Sources", index];
            if (parameter != null) {
                string text = null;
                parameter.GetValue(ref text);
                // A null result means the text is not a number list. It is then stored as the
                // sources script and the sources are left as they are.
                double[] sources = ScriptParameter.ParseList(text);
                if (sources != null) {
                    Sweep.Sources = sources;
                    sourcesScript = null;
                } else {
                    sourcesScript = text;
                }
            }
            // A packed value also clears the compliance script, since setting Sweep.Compliance
            // does not clear it.
            ScriptParameter.Unpack(package, "Measurement.Primary.Compliance", index,
                t => complianceScript = t, v => { Sweep.Compliance = v; complianceScript = null; });
        }
    }
}
