/*
 * Extends a primary current-sweep setup so that each sweep parameter (locus, scale, start, stop,
 * step width, compliance and power compliance) can hold script text instead of a value. Each value
 * property's setter drops its script. Each script setter stores text as given, except
 * PowerComplianceScript, which keeps only text the base parser rejects. Evaluate resolves pending
 * scripts through an IScriptContext in a fixed order and then evaluates the enabled synchronous
 * sweep. Pack and Unpack map each parameter to a "Measurement.Primary.*" entry at index 0: strings
 * carry scripts or descriptor names, and numbers carry fixed values.
 */
using System;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using System.Xml.Serialization;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    [XmlRoot(ElementName = "SmuPrimaryISweepScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class SmuPrimaryISweepScript : 
        SmuPrimaryISweepSetup, ISmuPrimaryISweepScript

    {
        /// <summary>
        /// Sweep locus text or script. Null when Locus holds a fixed value, in which case Pack
        /// writes Locus.ToString().
        /// </summary>
        string locusScript;
        /// <summary>
        /// Sweep scale descriptor or script.
        /// </summary>
        string scaleScript;
        /// <summary>
        /// Sweep start value(s) or script.
        /// </summary>
        string startScript;
        /// <summary>
        /// Sweep stop value(s) or script.
        /// </summary>
        string stopScript;
        /// <summary>
        /// Sweep step width(s) or script.
        /// </summary>
        string stepWidthScript;
        /// <summary>
        /// Compliance value or script.
        /// </summary>
        string complianceScript;
        /// <summary>
        /// Compliance power value or script.
        /// </summary>
        string powerComplianceScript;

        /// <summary>
        /// Supplies a SmuSynchronousISweepScript to the base. The Synchronous property casts
        /// base.Synchronous back to that type, and every script field starts null, meaning fixed
        /// values.
        /// </summary>
        public SmuPrimaryISweepScript() 
            : base(new NullSetupContext(), SmuDescriptor.CreateVirtual(), new SmuSynchronousISweepScript())
        {
            locusScript = null;
            scaleScript = null;
            startScript = null;
            stopScript = null;
            stepWidthScript = null;
            complianceScript = null;
            powerComplianceScript = null;
        }

        /// <summary>
        /// Copy constructor behind Clone. Script strings are immutable, so copying the references
        /// carries every pending script over.
        /// </summary>
        protected SmuPrimaryISweepScript(SmuPrimaryISweepScript x)
            : base(x)
        {
            locusScript = x.locusScript;
            scaleScript = x.scaleScript;
            startScript = x.startScript;
            stopScript = x.stopScript;
            stepWidthScript = x.stepWidthScript;
            complianceScript = x.complianceScript;
            powerComplianceScript = x.powerComplianceScript;
        }

        /// <summary>
        /// This value/script pairing repeats for Scale, Start, Stop, Compliance and
        /// PowerCompliance. Assigning a concrete value drops the script, so Evaluate stops
        /// overriding it and Pack writes the value.
        /// </summary>
        [XmlIgnore]
        public override IDescriptor Locus
        {
            get
            {
                return base.Locus;
            }
            set
            {
                base.Locus = value;
                locusScript = null;     // clear script cache
            }
        }
        
        /// <summary>
        /// Stored as given, without trimming or validation. Unpack places any locus name that
        /// SweepMode.FindInLoci does not match here.
        /// </summary>
        public string LocusScript 
        {
            get { return locusScript; }
            set { locusScript = value; }
        }

        [XmlIgnore]
        public override IDescriptor Scale
        {
            get
            {
                return base.Scale;
            }
            set
            {
                base.Scale = value;
                scaleScript = null;     // clear script cache
            }
        }
        
        /// <summary>
        /// Beyond holding a script, a non-null value also switches StepWidth and StepWidths to
        /// their linear-series forms.
        /// </summary>
        public string ScaleScript 
        { 
            get { return scaleScript; } 
            set { scaleScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble Start
        {
            get
            {
                return base.Start;
            }
            set
            {
                base.Start = value;
                startScript = null;     // clear script cache
            }
        }
        
        public string StartScript 
        { 
            get { return startScript; } 
            set { startScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble Stop
        {
            get
            {
                return base.Stop;
            }
            set
            {
                base.Stop = value;
                stopScript = null;     // clear script cache
            }
        }
        
        public string StopScript 
        { 
            get { return stopScript; } 
            set { stopScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble StepWidth
        {
            get
            {
                // While a scale script is pending, the step width is computed for a linear series
                // rather than read from the stored value.
                if (ScaleScript != null)
                {
                    return (base.CalcStepWidthForLinearSeries());
                }
                else
                {
                    return base.StepWidth;
                }
            }
            set
            {
                // Mirrors the getter. A pending scale script routes the value through the
                // linear-series setter instead of base.StepWidth.
                if (ScaleScript == null)
                {
                    base.StepWidth = value;
                }
                else
                {
                    base.SetStepWidthForLinearSeries(value);
                }
                stepWidthScript = null;     // clear script cache
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble[] StepWidths
        {
            get 
            {
                if (ScaleScript != null)
                {
                    // 'Step' as a column header
                    // - Allows all step widths (value limited).
                    return SmuPrimaryISweepSetup.typicalLinearStepWidths;
                }
                else
                {
                    // With a fixed scale, the base class decides which step widths are offered.
                    return base.StepWidths; 
                }
            }
        }

        public string StepWidthScript
        {
            get { return stepWidthScript; }
            set { stepWidthScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble StepCount
        {
            get
            {
                // A pending start, stop or step script leaves the count undefined until Evaluate
                // runs, so NaN with an invalid qualifier is reported. For example, StartScript set
                // and StepWidthScript null still gives NaN.
                if (startScript != null || stopScript != null || stepWidthScript != null)
                {
                    return new IntegralQualifiedDouble(double.NaN, new InvalidValidityQualifier());
                }

                return base.StepCount;
            }
        }

        [XmlIgnore]
        public override IQualifiedDouble Compliance
        {
            get
            {
                return base.Compliance;
            }
            set
            {
                base.Compliance = value;
                complianceScript = null;    // clear script cache
            }
        }
        
        public string ComplianceScript
        {
            get { return complianceScript; }
            set { complianceScript = value; }
        }

        [XmlIgnore]
        public override IQualifiedDouble PowerCompliance
        {
            get
            {
                return base.PowerCompliance;
            }
            set
            {
                base.PowerCompliance = value;
                powerComplianceScript = null;    // clear script cache
            }
        }

        public string PowerComplianceScript
        {
            get { return powerComplianceScript; }
            set
            {
                try
                {
                    // Text the base parser accepts leaves powerComplianceScript unchanged. Only
                    // text rejected with ArgumentException is stored as a script.
                    base.ParseAsPowerCompliance(value);
                }
                catch (ArgumentException)
                {
                    powerComplianceScript = value;
                }
            }
        }

        [XmlIgnore]
        public override bool PowerCompliant
        {
            get
            {
                return (powerComplianceScript == null)  // so compliance script is interpreted as INF.
                    && base.PowerCompliant;
            }
        }

        #region IPrimitiveScript Members

        [XmlIgnore]
        ISmuSynchronousSweepScript ISmuPrimarySweepScript.Synchronous
        {
            // Both explicit interface members return the same concrete Synchronous object, typed
            // for the generic and the current-sweep script interfaces.
            get { return this.Synchronous; }
        }

        [XmlIgnore]
        ISmuSynchronousISweepScript ISmuPrimaryISweepScript.Synchronous
        {
            get { return this.Synchronous; }
        }

        [XmlIgnore]
        public SmuSynchronousISweepScript Synchronous
        {
            // The cast succeeds only while base.Synchronous is a SmuSynchronousISweepScript, as
            // the parameterless constructor supplies.
            get { return (SmuSynchronousISweepScript)base.Synchronous; }
        }

        [XmlIgnore]
        public override SmuSynchronousISweepSetup SynchronousIO
        {
            // Reads always give null and writes are ignored. The underlying base value is reached
            // only through ScriptableSynchronousIO.
            get { return null; }
            set { }
        }

        public virtual SmuSynchronousISweepScript ScriptableSynchronousIO
        {
            // Same cast rule as Synchronous: base.SynchronousIO must be a
            // SmuSynchronousISweepScript or this getter throws InvalidCastException.
            get { return (SmuSynchronousISweepScript)base.SynchronousIO; }
            set { base.SynchronousIO = value; }
        }

        #endregion

        #region ICloneable Members

        public override object Clone()
        {
            return new SmuPrimaryISweepScript(this);
        }

        #endregion

        #region IScript Members

        /// <summary>
        /// Locus and scale are resolved first, so the scale is set before start, stop and step are
        /// applied. Compliance and power compliance follow, then the synchronous sweep. Any script
        /// exception stops the sequence, leaving earlier parameters already updated.
        /// </summary>
        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);
            // Snapshot of the step width taken before any script changes the range. It is cloned
            // so later base changes leave it as it was.
            IQualifiedDouble stepWidth = (IQualifiedDouble)(base.StepWidth.Clone());
            bool reapplyStepWidth = false;
            EvaluateLocusScript(context);
            EvaluateScaleScript(context);

            if (EvaluateStartScript(context))
            {
                reapplyStepWidth = true;
            }

            if (EvaluateStopScript(context))
            {
                reapplyStepWidth = true;
            }

            // A step script, if present, already applied its own width. Without one, the saved
            // width is reapplied through FixStepWidth whenever start or stop changed. For example,
            // only StartScript set: the range moves and the earlier step width is restored
            // afterward.
            if (!EvaluateStepWidthScript(context))
            {
                if (reapplyStepWidth)
                {
                    FixStepWidth(stepWidth);
                }
            }

            EvaluateComplianceScript(context);
            EvaluatePowerComplianceScript(context);
            
            // The synchronous sweep is evaluated only when it is enabled and implements IScript. A
            // disabled one keeps its scripts unresolved.
            if (this.Synchronous.Enabled)
            {
                IScript synchro = this.Synchronous as IScript;
                if (synchro != null)
                {
                    synchro.Evaluate(context);
                }
            }
        }

        #endregion

        /// <summary>
        /// Each parameter is written as its script text when one is pending, otherwise as its
        /// value: descriptor text for locus and scale, and a double for the others. Unpack relies
        /// on this string/number split to tell scripts from values.
        /// </summary>
        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);
            
            //
            // Sweep setup.
            package.AddParameter("Measurement.Primary.Locus", 0, 
                this.LocusScript == null ? this.Locus.ToString() : this.LocusScript);
            package.AddParameter("Measurement.Primary.Scale", 0, 
                this.ScaleScript == null ? this.Scale.ToString() : this.ScaleScript);

            if (this.StartScript != null)
            {
                package.AddParameter("Measurement.Primary.Start", 0, this.StartScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Start", 0, this.Start.Value);
            }

            if (this.StopScript != null)
            {
                package.AddParameter("Measurement.Primary.Stop", 0, this.StopScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Stop", 0, this.Stop.Value);
            }

            if (this.StepWidthScript != null)
            {
                package.AddParameter("Measurement.Primary.Step", 0, this.StepWidthScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Step", 0, this.StepWidth.Value);
            }

            if (this.ComplianceScript != null)
            {
                package.AddParameter("Measurement.Primary.Compliance", 0, this.ComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.Compliance", 0, this.Compliance.Value);
            }
            if (this.PowerComplianceScript != null)
            {
                package.AddParameter("Measurement.Primary.PowerCompliance", 0, this.PowerComplianceScript);
            }
            else
            {
                package.AddParameter("Measurement.Primary.PowerCompliance", 0, this.PowerCompliance.Value);
            }
            // Synchro-IO and Buffer Sweep Control
            if (this.Synchronous.Enabled)
            {
                // Synchronous parameters are packed only when the synchronous sweep is enabled,
                // matching Unpack.
                Synchronous.Pack(package);
            }
        }

        /// <summary>
        /// Reverses Pack. Locus and scale names that match known descriptors are assigned to base
        /// directly, which bypasses the overrides, so any script already held is not cleared.
        /// Unmatched names become scripts. Numeric parameters stored as strings become scripts;
        /// otherwise the number is set on base as a FullScaleQualifiedDouble.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            
            // Sweep mode
            #region Locus
            {
                Parameter locus = package.Parameters["Measurement.Primary.Locus"];
                if (locus != null)
                {
                    string work = null;
                    locus.GetValue(out work);

                    // Only names found among the SweepMode loci count as fixed values; anything
                    // else is kept as LocusScript.
                    IDescriptor locus_base = SweepMode.FindInLoci(work);
                    if (locus_base != null)
                    {
                        base.Locus = locus_base;
                    }
                    else
                    {
                        LocusScript = work;
                    }
                }
            }
            #endregion

            // Sweep range
            #region Scale
            {
                Parameter scale = package.Parameters["Measurement.Primary.Scale"];
                if (scale != null)
                {
                    string work = null;
                    scale.GetValue(out work);
                    
                    // Matched against SweepScale's full set here, whereas EvaluateScaleScript
                    // matches against base.Scales.
                    IDescriptor scale_base = SweepScale.FindInSet(work);
                    if (scale_base != null)
                    {
                        base.Scale = scale_base;
                    }
                    else
                    {
                        ScaleScript = work;
                    }
                }
            }
            #endregion

            #region Start
            {
                Parameter start = package.Parameters["Measurement.Primary.Start"];
                if (start != null)
                {
                    string work = null;
                    start.GetValue(out work);

                    // A non-null string means the parameter was packed as script text. Otherwise
                    // it is read again as a double. The same pattern repeats for stop, step,
                    // compliance and power compliance.
                    if (work != null)
                    {
                        StartScript = work;
                    }
                    else
                    {
                        double base_value = base.Start.Value;

                        start.GetValue(out base_value);
                        
                        // Set on base, bypassing the override, so any StartScript already held
                        // stays pending.
                        base.Start = new FullScaleQualifiedDouble(base_value);
                    }
                }
            }
            #endregion

            #region Stop
            {
                Parameter stop = package.Parameters["Measurement.Primary.Stop"];
                if (stop != null)
                {
                    string work = null;
                    stop.GetValue(out work);

                    if (work != null)
                    {
                        StopScript = work;
                    }
                    else
                    {
                        double base_value = base.Stop.Value;

                        stop.GetValue(out base_value);

                        base.Stop = new FullScaleQualifiedDouble(base_value);
                    }
                }
            }
            #endregion

            #region Step
            {
                Parameter step_width = package.Parameters["Measurement.Primary.Step"];
                if (step_width != null)
                {
                    string work = null;
                    step_width.GetValue(out work);

                    if (work != null)
                    {
                        StepWidthScript = work;
                    }
                    else
                    {
                        double base_value = base.StepWidth.Value;

                        step_width.GetValue(out base_value);

                        // Assigning base.StepWidth directly skips the linear-series routing that
                        // the StepWidth override applies when a scale script is pending.
                        base.StepWidth = new FullScaleQualifiedDouble(base_value);
                    }
                }
            }
            #endregion

            // Compliance
            #region Compliance
            {
                Parameter compliance = package.Parameters["Measurement.Primary.Compliance"];
                if (compliance != null)
                {
                    string work = null;
                    compliance.GetValue(out work);

                    if (work != null)
                    {
                        ComplianceScript = work;
                    }
                    else
                    {
                        double base_value = base.Compliance.Value;

                        compliance.GetValue(out base_value);

                        base.Compliance = new FullScaleQualifiedDouble(base_value);
                    }
                }
            }
            #endregion

            #region Power Compliance
            {
                Parameter power_compliance = package.Parameters["Measurement.Primary.PowerCompliance"];
                if (power_compliance != null)
                {
                    string work = null;
                    power_compliance.GetValue(out work);

                    if (work != null)
                    {
                        PowerComplianceScript = work;
                    }
                    else
                    {
                        double base_value = base.PowerCompliance.Value;

                        power_compliance.GetValue(out base_value);

                        try
                        {
                            base.PowerCompliance = new FullScaleQualifiedDouble(base_value);
                        }
                        catch (Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface.SmuPwrCmpOutOfRangeException error)
                        {
                            throw error;
                        }
                    }
                }
            }
            #endregion

            // Sweep Control
            if (this.Synchronous.Enabled)
            {
                // Enabled is checked as currently set on the synchronous sweep, not read from this
                // package.
                Synchronous.Unpack(package);
            }
        }

        #region Utilities

        /// <summary>
        /// Assigning through base leaves locusScript in place, so the script is evaluated again on
        /// each call and Pack still writes the text. A non-string result is rethrown unchanged as
        /// NonStringScriptException.
        /// </summary>
        private void EvaluateLocusScript(IScriptContext context)
        {
            if (locusScript != null)
            {
                try
                {
                    base.Locus = SweepMode.FindInLoci(context.EvaluateAsString(locusScript));
                }
                catch (NonStringScriptException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Like the locus, the result is set through base, so the scale script survives evaluation.
        /// </summary>
        private void EvaluateScaleScript(IScriptContext context)
        {
            if (scaleScript != null)
            {
                string evaluated = string.Empty;
                try
                {
                    evaluated = context.EvaluateAsString(scaleScript);
                }
                catch (NonStringScriptException)
                {
                    throw;
                }

                // The evaluated name must match one of base.Scales. Otherwise
                // SmuSweepScaleOutOfOptionsException reports the name together with the allowed
                // options.
                IDescriptor scale = DescriptorFinder.Find(evaluated, base.Scales);
                if (scale != null)
                {
                    base.Scale = scale;
                }
                else
                {
                    throw new SmuSweepScaleOutOfOptionsException(evaluated, base.Scales);
                }
            }
        }

        /// <summary>
        /// Returns whether a start script was applied. Evaluate uses this to decide whether to
        /// reapply the saved step width.
        /// </summary>
        private bool EvaluateStartScript(IScriptContext context)
        {
            if (startScript != null)
            {
                try
                {
                    base.Start = context.EvaluateAsNumeric(startScript);
                }
                catch (NonNumericScriptException)
                {
                    throw;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Same contract as EvaluateStartScript, for the stop value. The return value feeds the
        /// same step-width decision in Evaluate.
        /// </summary>
        private bool EvaluateStopScript(IScriptContext context)
        {
            if (stopScript != null)
            {
                try
                {
                    base.Stop = context.EvaluateAsNumeric(stopScript);
                }
                catch (NonNumericScriptException)
                {
                    throw;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Applies the evaluated number through FixStepWidth rather than base.StepWidth. Returning
        /// true tells Evaluate to skip reapplying the saved width.
        /// </summary>
        private bool EvaluateStepWidthScript(IScriptContext context)
        {
            if (stepWidthScript != null)
            {
                try
                {
                    this.FixStepWidth(context.EvaluateAsNumeric(stepWidthScript));
                }
                catch (NonNumericScriptException)
                {
                    throw;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Evaluated as a number and set through base, so the compliance script stays pending for
        /// later evaluations and for Pack.
        /// </summary>
        private void EvaluateComplianceScript(IScriptContext context)
        {
            if (complianceScript != null)
            {
                try
                {
                    base.Compliance = context.EvaluateAsNumeric(complianceScript);
                }
                catch (NonNumericScriptException)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Same as the compliance script. While powerComplianceScript is non-null, PowerCompliant
        /// reports false even after evaluation.
        /// </summary>
        private void EvaluatePowerComplianceScript(IScriptContext context)
        {
            if (powerComplianceScript != null)
            {
                try
                {
                    base.PowerCompliance = context.EvaluateAsNumeric(powerComplianceScript);
                }
                catch (NonNumericScriptException)
                {
                    throw;
                }
            }
        }
        #endregion
    }
}
