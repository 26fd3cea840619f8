/*
 * Lets an SMU port setup name its unit either as a fixed SmuDescriptor or as script text that is
 * resolved later. Text given to SmuDscrScript is trimmed and parsed. If it parses, it replaces
 * SmuDscr and the cached script is dropped; otherwise the text is kept. Evaluate resolves a kept
 * script through an IScriptContext. Pack writes the script or descriptor text together with the
 * series resistor and filter, and Unpack reads those three back by port index.
 * SmuPortScriptProvider lets the port-setup provider create this class.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using System.Xml.Serialization;
using SpaSmuDescriptor = Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SpaSmuDescriptor;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    [XmlRoot(ElementName = "SmuPortScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class SmuPortScript : 
        SmuPortSetup, 
        ISmuPortScript
    {
        /// <summary>
        /// Unparsed SMU descriptor text. Null means SmuDscr is a fixed descriptor, and Pack then
        /// writes SmuDscr.ToString() instead.
        /// </summary>
        string smuDscrScript;

        /// <summary>
        /// XmlSerializer needs a public parameterless constructor. This one supplies a
        /// NullSetupContext and a virtual descriptor.
        /// </summary>
        public SmuPortScript()
            : this(new NullSetupContext(), SmuDescriptor.CreateVirtual())
        {}

        public SmuPortScript(ISetupContext context, SmuDescriptor smuDscr)
            : base(context, smuDscr)
        {
            smuDscrScript = null;
        }

        /// <summary>
        /// Copy constructor behind Clone. Strings are immutable, so copying the reference carries
        /// the script over.
        /// </summary>
        protected SmuPortScript(SmuPortScript x)
            : base(x)
        {
            this.smuDscrScript = x.smuDscrScript;
        }

        [XmlIgnore]
        public override SmuDescriptor SmuDscr
        {
            get { return base.SmuDscr; }
            set
            {
                base.SmuDscr = value;
                // Assigning a concrete descriptor discards any pending script, so Pack writes the
                // descriptor and Evaluate leaves it alone.
                smuDscrScript = null;
            }
        }
        
        public string SmuDscrScript 
        {
            get { return smuDscrScript; }
            set
            {
                // Null or whitespace-only input clears the script. Otherwise value is trimmed in
                // place, so both parsing and caching see the trimmed text.
                if (value == null || (value = value.Trim()).Length == 0)
                {
                    smuDscrScript = null;   // clear script cache
                    return;
                }

                try
                {
                    // Text that parses goes through the SmuDscr setter, which also nulls
                    // smuDscrScript. So a parsable string never stays cached as a script.
                    SmuDscr = SmuDescriptor.Parse(value);
                }
                catch (System.ArgumentException)
                {
                    // Only text that SmuDescriptor.Parse rejects with ArgumentException is cached,
                    // for Evaluate to resolve later.
                    smuDscrScript = value;
                }
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble OutputVoltageComparison
        {
            get
            {
                return base.OutputVoltageComparison;
            }
            set
            {
                base.OutputVoltageComparison = value;
                // The null reaches ParseAsOutputVoltageComparison. The resulting
                // ArgumentNullException derives from ArgumentException and is caught by the setter
                // below.
                OutputVoltageComparisonScript = null;   // clear script cache
            }
        }

        public string OutputVoltageComparisonScript
        {
            get
            {
                // Reads always return an empty string, whatever was assigned.
                return string.Empty;
            }
            set
            {
                try
                {
                    // Only the text of the "off" comparison is accepted. Any other text throws
                    // ArgumentException here and is swallowed, leaving OutputVoltageComparison
                    // unchanged.
                    OutputVoltageComparison = ParseAsOutputVoltageComparison(value);
                }
                catch (ArgumentException) {}
            }
        }

        #region ICloneable Members

        public override object Clone()
        {
            return new SmuPortScript(this);
        }

        #endregion

        #region IScript Members

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            // Only the SMU descriptor script is resolved here. Series resistor and filter are
            // always fixed values.
            EvaluateSmuDscrScript(context);
        }

        #endregion

        #region IPackable Members

        /// <summary>
        /// Writes three parameters under the given port index. The unit slot gets the raw script
        /// when one is cached, otherwise the descriptor text, so Unpack can restore either form.
        /// </summary>
        public void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);

            package.AddParameter("Measurement.Port.Unit", index, 
                smuDscrScript == null ? SmuDscr.ToString() : smuDscrScript);
            package.AddParameter("Measurement.Port.SeriesResistor", index, SeriesResistor.ToString());
            package.AddParameter("Measurement.Port.Filter", index, Filter.ToString());
        }
        
        public void Unpack(IParameterPack package, int index)
        {
            // Delegates with a freshly constructed TranslationSet.
            Unpack(package, index, new TranslationSet());
        }

        public void Unpack(IParameterPack package, int index, TranslationSet translations)
        {
            Throw.ForNull(package);

            Parameter dscr = package.Parameters["Measurement.Port.Unit", index];
            if (dscr != null)
            {
                string work = null;
                dscr.GetValue(out work);

                try
                {
                    // The stored text is translated before parsing. If parsing fails, the
                    // untranslated text goes to SmuDscrScript, which trims it, tries parsing once
                    // more and otherwise caches it.
                    this.SmuDscr = SmuDescriptor.Parse(translations["Measurement.Port.Unit"].Translate(work));
                }
                catch (System.ArgumentException)
                {
                    SmuDscrScript = work;
                }
            }

            Parameter resistor = package.Parameters["Measurement.Port.SeriesResistor", index];
            if (resistor != null)
            {
                string work = null;
                resistor.GetValue(out work);
                // Resistor and filter names not found in their known sets are ignored, keeping the
                // current settings.
                IDescriptor resistor_base = SmuPortSetup.Resistor.FindInSet(work);
                if (resistor_base != null)
                {
                    SeriesResistor = resistor_base;
                }
            }

            Parameter filter = package.Parameters["Measurement.Port.Filter", index];
            if (filter != null)
            {
                string work = null;
                filter.GetValue(out work);
                IDescriptor switch_base = Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics.Switch.FindInSet(work);
                if (switch_base != null)
                {
                    Filter = switch_base;
                }
            }
        }

        #endregion
        #region Utilities

        /// <summary>
        /// Resolves a cached descriptor script. Assigning through base.SmuDscr bypasses the
        /// override that would null smuDscrScript, so the script survives for later evaluations and
        /// is still what Pack writes.
        /// </summary>
        private void EvaluateSmuDscrScript(IScriptContext context)
        {
            if (smuDscrScript != null)
            {
                // Kept so the new descriptor can inherit the instrument names of the one it
                // replaces.
                SmuDescriptor prev = base.SmuDscr;  // Store previous value.

                // Both the evaluated descriptor and prev are cast to SpaSmuDescriptor. If a cast
                // fails after the assignment, base.SmuDscr already holds the evaluated descriptor
                // when the exception is rethrown.
                try
                {
                    // Evaluate SMU descriptor
                    base.SmuDscr = (SmuDescriptor)context.EvaluateAsDescriptor(smuDscrScript);

                    // Restore instrument names.
                    ((SpaSmuDescriptor)base.SmuDscr).IName = ((SpaSmuDescriptor)prev).IName;
                    ((SpaSmuDescriptor)base.SmuDscr).VName = ((SpaSmuDescriptor)prev).VName;
                }
                catch (NonDescriptorScriptException)
                {
                    // A non-descriptor result and a failed cast both surface as
                    // NonSmuDescriptorScriptException carrying the script text.
                    throw new NonSmuDescriptorScriptException(smuDscrScript);
                }
                catch (InvalidCastException)
                {
                    throw new NonSmuDescriptorScriptException(smuDscrScript);
                }
            }
        }

        private void EvaluateOutputVoltageComparisonScript(IScriptContext context)
        {
        }

        /// <summary>
        /// Recognizes only the "off" comparison, by matching the trimmed script against its
        /// ToString text. Null throws ArgumentNullException; any other text throws
        /// ArgumentException.
        /// </summary>
        private static IQualifiedDouble ParseAsOutputVoltageComparison(string script)
        {
            if (script == null)
            {
                throw new System.ArgumentNullException();
            }

            IQualifiedDouble off = SetupIntrinsic.CreateOutputVoltageComparisonOff();
            if (off.ToString() == script.Trim())
            {
                return off;
            }
            else
            {
                throw new System.ArgumentException();
            }
        }
        #endregion
    }

    public class SmuPortScriptProvider : SmuPortSetupProvider
    {
        /// <summary>
        /// Overrides the base provider's factory, so ports it creates are scriptable SmuPortScript
        /// instances.
        /// </summary>
        protected override ChannelUnitPortSetup Create(ISetupContext context, SmuDescriptor smuDscr)
        {
            return new SmuPortScript(context, smuDscr);
        }
    }
}
