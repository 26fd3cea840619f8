/*
 * Extends the high-resolution A/D converter setup so that its mode and integration coefficient can
 * be given as script text, evaluated later against a script context, and packed to or unpacked
 * from indexed parameters. Changing Mode may switch base.IntegTime among the three script-capable
 * setups. For this reason Evaluate resolves the mode script first, carries the coefficient or its
 * script over to the newly selected setup, and then evaluates that setup. Pack writes script text
 * wherever a script is set.
 */
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    /// <summary>
    /// A/D Converter in HR mode
    /// </summary>
    [XmlRoot("HrAdcScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class HrAdcScript : HrAdcSetup, IHrAdcScript
    {
        /// <summary>
        /// Script text for the mode; null means the Mode descriptor applies as set.
        /// </summary>
        private string modeScript;

        /// <summary>
        /// Gives the base script subclasses for all three integration-time setups, so the casts in
        /// IntegTime, Auto, Manual, Plc and the Scriptable properties hold for an instance built
        /// here.
        /// </summary>
        public HrAdcScript()
            : base(new NullSetupContext(),
                   new HrAdcAutoIntegTimeScript(),
                   new HrAdcManualIntegTimeScript(),
                   new HrAdcPlcIntegTimeScript()
                )
        {
            this.modeScript = null;            
        }

        protected HrAdcScript(HrAdcScript x)
            : base(x)
        {
            this.modeScript = x.modeScript;
        }

        #region Scriptable properties

        // Mode
        [XmlIgnore()]
        public override IDescriptor Mode
        {
            get {
                return base.Mode;
            }
            set {
                base.Mode = value;
                this.modeScript = null;
            }
        }

        public string ModeScript
        {
            get {
                return this.modeScript;
            }
            set {
                this.modeScript = value;
            }
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Exposes the current setup through its script interface; the cast assumes the setup in
        /// use is a script type.
        /// </summary>
        [XmlIgnore()]
        public new IHrAdcIntegTimeScript IntegTime
        {
            get { return (IHrAdcIntegTimeScript)base.IntegTime; }
            set { base.IntegTime = (IHrAdcIntegTimeSetup)value; }
        }

        [XmlIgnore()]
        IHrAdcAutoIntegTimeScript IHrAdcScript.Auto
        {
            get { return this.Auto; }
        }

        [XmlIgnore()]
        public new HrAdcAutoIntegTimeScript Auto
        {
            get { return (HrAdcAutoIntegTimeScript)base.Auto; }
        }

        /// <summary>
        /// Hidden from XML, always reads as null, and discards any assignment. The same base object
        /// is read and set through ScriptableAutoIO, which XmlSerializer includes because it
        /// carries no XmlIgnore.
        /// </summary>
        [XmlIgnore()]
        public override HrAdcAutoIntegTimeSetup AutoIO
        {
            get { return null; }
            set { ; }
        }

        public virtual HrAdcAutoIntegTimeScript ScriptableAutoIO
        {
            get { return (HrAdcAutoIntegTimeScript)base.AutoIO; }
            set { base.AutoIO = value; }
        }

        [XmlIgnore()]
        IHrAdcManualIntegTimeScript IHrAdcScript.Manual
        {
            get { return this.Manual; }
        }

        [XmlIgnore()]
        public new HrAdcManualIntegTimeScript Manual
        {
            get { return (HrAdcManualIntegTimeScript)base.Manual; }
        }

        /// <summary>
        /// Same arrangement as AutoIO, with ScriptableManualIO carrying the real setup.
        /// </summary>
        [XmlIgnore()]
        public override HrAdcManualIntegTimeSetup ManualIO
        {
            get { return null; }
            set { ; }
        }

        public virtual HrAdcManualIntegTimeScript ScriptableManualIO
        {
            get { return (HrAdcManualIntegTimeScript)base.ManualIO; }
            set { base.ManualIO = value; }
        }

        [XmlIgnore()]
        IHrAdcPlcIntegTimeScript IHrAdcScript.Plc
        {
            get { return this.Plc; }
        }

        [XmlIgnore()]
        public new HrAdcPlcIntegTimeScript Plc
        {
            get { return (HrAdcPlcIntegTimeScript)base.Plc; }
        }

        /// <summary>
        /// Same arrangement as AutoIO, with ScriptablePlcIO carrying the real setup.
        /// </summary>
        [XmlIgnore()]
        public override HrAdcPlcIntegTimeSetup PlcIO
        {
            get { return null; }
            set { ; }
        }

        public virtual HrAdcPlcIntegTimeScript ScriptablePlcIO
        {
            get { return (HrAdcPlcIntegTimeScript)base.PlcIO; }
            set { base.PlcIO = value; }
        }

        #endregion

        public override object Clone()
        {
            return new HrAdcScript(this);
        }

        public void Evaluate(IScriptContext  context)
        {
            Throw.ForNull(context);
            // Must run first: a new mode can switch base.IntegTime, and the coefficient script
            // evaluated next has to belong to the setup of that mode.
            EvaluateModeScript(context);
            if (base.IntegTime is IScript) {
                ((IScript)base.IntegTime).Evaluate(context);
            }
        }

        public void Pack(IParameterPack package)
        {
            Pack(package, 0);
        }

        /// <summary>
        /// Writes AutoZero, Mode and Coeff at the given index. Mode goes out as its script text
        /// when one is set, otherwise as the descriptor string, so a mode script survives a Pack
        /// followed by an Unpack.
        /// </summary>
        public void Pack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            package.AddParameter("Measurement.Adc.HighResolution.AutoZero", index, this.AutoZeroSwitch.ToString());
            package.AddParameter("Measurement.Adc.HighResolution.Mode", index, (this.modeScript == null) ? this.Mode.ToString() : this.modeScript);
            // Script text is packed verbatim in place of the number whenever it is present.
            if (this.IntegTime.CoeffScript != null) {
                package.AddParameter("Measurement.Adc.HighResolution.Coeff", index, this.IntegTime.CoeffScript);
            } else {
                package.AddParameter("Measurement.Adc.HighResolution.Coeff", index, base.IntegTime.Coeff.Value);
            }
        }

        public void Unpack(IParameterPack package)
        {
            Unpack(package, 0);
        }

        public void Unpack(IParameterPack package, int index)
        {
            Throw.ForNull(package);
            // AutoZeroSwitch
            {
                Parameter parameter = package.Parameters["Measurement.Adc.HighResolution.AutoZero", index];
                if (parameter != null) {
                    string text = null;
                    parameter.GetValue(ref text);
                    // Auto-zero text that is not found in the Switch set is ignored, leaving the
                    // current switch.
                    Switch autoZero = Switch.FindInSet(text);
                    if (autoZero != null) {
                        this.AutoZeroSwitch = autoZero;
                    }
                }
            }
            // Mode
            {
                // Mode is read before Coeff because setting Mode can change which setup IntegTime
                // refers to, and the coefficient must land on the setup of the unpacked mode.
                Parameter parameter = package.Parameters["Measurement.Adc.HighResolution.Mode", index];
                if (parameter != null) {
                    string text = null;
                    parameter.GetValue(ref text);
                    // Text naming a known mode becomes the descriptor, and its setter clears any
                    // mode script. Any other text is kept as the mode script and Mode stays
                    // unchanged until Evaluate.
                    IDescriptor mode = HrAdcIntegTimeSetup.IntegrationMode.FindInSet(text);
                    if (mode != null) {
                        this.Mode = mode;
                    } else {
                        this.modeScript = text;
                    }
                }
            }
            // Coeff
            {
                Parameter parameter = package.Parameters["Measurement.Adc.HighResolution.Coeff", index];
                if (parameter != null) {
                    string script = null;
                    parameter.GetValue(ref script);
                    if (script != null) {
                        this.IntegTime.CoeffScript = script;
                    } else {
                        // Seeds the read with the current coefficient, then stores the result as a
                        // FullScaleQualifiedDouble.
                        double coeff = base.IntegTime.Coeff.Value;
                        parameter.GetValue(ref coeff);
                        base.IntegTime.Coeff = new FullScaleQualifiedDouble(coeff);
                    }
                }
            }
        }

        #region Private methods

        private void EvaluateModeScript(IScriptContext  context)
        {
            if (this.modeScript == null) {
                return;
            }
            try {
                // Remembers the setup in use before the mode changes, so that its coefficient can
                // be carried over.
                var travelingIntegTime = (IHrAdcIntegTimeScript)base.IntegTime;
                // The script must yield a string naming one of this.Modes. Text naming none raises
                // UnresolvedDescriptorException, which is rethrown below as
                // HrAdcIntegModeOutOfOptionsException together with the value and the allowed
                // modes.
                base.Mode = DescriptorResolver.Resolve(context.EvaluateAsString(this.modeScript), this.Modes);
                var currentIntegTime = (IHrAdcIntegTimeScript)base.IntegTime;

                // Nothing moves unless the mode actually switched setups.
                if (currentIntegTime != travelingIntegTime) {
                    if (travelingIntegTime.CoeffScript == null) {
                        // numeric to numeric transition (the values should be already set commonly).
                        ((IHrAdcIntegTimeSetup)currentIntegTime).Coeff = ((IHrAdcIntegTimeSetup)travelingIntegTime).Coeff; // just in case.
                    } else {
                        // script to script.
                        currentIntegTime.CoeffScript = travelingIntegTime.CoeffScript;
                    }
                }
            } catch (NonStringScriptException) {
                throw;
            } catch (UnresolvedDescriptorException exc) {
                throw new HrAdcIntegModeOutOfOptionsException(exc.Value, this.Modes);
            }
        }

        #endregion
    }
}
