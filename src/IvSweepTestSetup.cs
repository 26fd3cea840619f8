/*
 * Configures an I/V sweep primitive test from a bound IvSweepScriptFunction and an
 * IvSweepChannelDefinition, which is passed that function through Define before its channel table
 * is used. Evaluate assigns channels, evaluates the function's parameters, then evaluates output.
 * Import and Export move channels, function, data processing, output and auto analysis through one
 * parameter pack in that order. After a measurement, AddChannelDataToInternalContext reshapes flat
 * sample rows into named vectors and adds them to the internal context. Summaries and secondary
 * sweep values for setup info are derived from the same function.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Nls;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.LormeTix.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Functions;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Analysis.Methods;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;


namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    [Guid("22E04F97-5258-4430-9694-5329303B6DFD")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [XmlRoot("IvSweepTestSetup", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")] 
    public class IvSweepTestSetup : PrimitiveTestSetup, IIvSweepTestSetup
    {
        // Backer fields
        private IvSweepScriptFunction.Binding function;
        /// <summary>
        /// Holds the channel table for the current function; each method that reads or assigns
        /// channels first calls Define with function.Bound, so the table follows the binding even
        /// after FunctionBinding is replaced.
        /// </summary>
        private IvSweepChannelDefinition channelDefinition;


        /// <summary>
        /// Builds a full function against Setup.GlobalContext; the channel definition is created
        /// against that same bound function.
        /// </summary>
        public IvSweepTestSetup()
            : base(new IvSweepTestSetupProfile())
        {
            function = new IvSweepScriptFunction.Binding(new IvSweepScriptFunction(Setup.GlobalContext));
            channelDefinition = new IvSweepChannelDefinition(Setup.GlobalContext, function.Bound);
        }

        /// <summary>
        /// Rejects a null context, then builds a minimum function from the given context instead of
        /// the global one.
        /// </summary>
        public IvSweepTestSetup(ISetupContext context)
            : base(new IvSweepTestSetupProfile())
        {
            Throw.ForNull(context);
            this.function = new IvSweepScriptFunction.Binding(IvSweepScriptFunction.CreateMinimum(context));
            this.channelDefinition = new IvSweepChannelDefinition(context, this.function.Bound);
        }

        /// <summary>
        /// Copy constructor used by Clone: both the function and the channel definition are cloned
        /// from x.
        /// </summary>
        protected IvSweepTestSetup(IvSweepTestSetup x)
            : base(x)
        {
            function = new IvSweepScriptFunction.Binding((IvSweepScriptFunction)x.function.Bound.Clone());
            channelDefinition = (IvSweepChannelDefinition)x.channelDefinition.Clone();
            // Calls Define with the cloned function so the copied channel definition is defined
            // against this instance's own function rather than x's.
            channelDefinition.Define(function.Bound);
        }

        // IIvSweepTestSetup.Function
        [XmlIgnore]
        IIvSweepScriptFunction IIvSweepTestSetup.Function
        {
            get { return function.Bound; }
        }

        [XmlIgnore]
        public IvSweepScriptFunction Function
        {
            get { return function.Bound; }
        }

        public IvSweepScriptFunction.Binding FunctionBinding
        {
            get { return function; }
            // Replacing the binding does not re-define channelDefinition here; every use of its
            // table calls Define again first.
            set { Throw.ForNotBindable(value); function = value; }
        }

        // IIvSweepTestSetup.ChannelDefinition
        [XmlIgnore]
        IIvSweepChannelDefinition IIvSweepTestSetup.ChannelDefinition
        {
            // Calls Define before returning, so interface callers get a table defined against the
            // binding current at the time of the call.
            get { return channelDefinition.Define(function.Bound); }
        }

        // IIvSweepTestSetup.OptionalDataSymbolDefinition
        [XmlIgnore]
        IOptionalDataSymbolDefinition IIvSweepTestSetup.OptionalDataSymbolDefinition
        {
            get { return channelDefinition.OptDataSymDef; }
        }

        /// <summary>
        /// The setter passes the value straight to the channel definition, unlike the two
        /// properties below, which store clones.
        /// </summary>
        public OptionalDataSymbolDefinition OptDataSymDefIO
        {
            get { return channelDefinition.OptDataSymDef; }
            set { channelDefinition.OptDataSymDef = value; }
        }

        public DataProcessDefinition DataProcessDefinitionIO
        {
            get { return dataProcessDefinition; }
            // Stores a clone of the assigned value, so later changes to the caller's object do not
            // reach this setup.
            set { dataProcessDefinition = (DataProcessDefinition)Verify.NotNull(value).Clone(); }
        }

        public OutputDefinition OutputIO
        {
            get { return output; }
            set { output = (OutputDefinition)Verify.NotNull(value).Clone(); }
        }


        // Protected properties to override PrimitiveTestSetup or VolatileObject
        protected override IMeasurementFunction BoundFunction
        {
            // Lets the base class reach the bound function through the measurement function
            // interface.
            get { return function.Bound; }
        }


        // Public methods to override VolatileObject
        public override object Clone()
        {
            // Goes through the protected copy constructor, so the clone has its own function and
            // channel definition.
            return new IvSweepTestSetup(this);
        }


        // Public methods to override PrimitiveTestSetup or VolatileObject
        public override void Preset()
        {
            base.Preset();
            // After the base preset, the function is preset against Setup.GlobalContext, not a
            // per-setup context.
            function.Bound.Preset(Setup.GlobalContext);
        }


        // Evaluate setup(s) with a TestContext
        public override void Evaluate(IScriptContext context)
        {
            // Order: channels are assigned from their scripts first, then the function's
            // parameters, then the output settings, all evaluated with the same context.
            IvSweepScriptFunction function = this.function.Bound;

            // Evaluate script to assign channels
            channelDefinition.Define(function).AssignChannels(context);

            // Evaluate setup parameters using the context
            function.Evaluate(context);

            // Evaluate setup(s) under our control using the context
            output.Evaluate(context);
        }


        // Transport serialization methods
        public override void Import(Agilent.B1500.Transport.PrimitiveTestSetup package)
        {
            // Rejects a null package before anything is read.
            Throw.ForNull(package);

            try
            {
                // Import all data from the package
                IParameterPack reader = package.CreateTestParameterPack();
                IvSweepScriptFunction function = this.function.Bound;
                // Channels are unpacked before the function so the unit bypass below is built from
                // the freshly read channel definition.
                channelDefinition.Define(function).Unpack(reader);

				// Supports unit bypass mechanism
				using (IvSweepChannelUnitBypass unitBypass = new IvSweepChannelUnitBypass(channelDefinition)) {

					// Maps the port unit and monitor unit parameters through the bypass
					// translation; the using block limits that translation to the function unpack
					// and disposes the bypass afterwards.
					TranslationSet translations = new TranslationSet();
					translations.Add("Measurement.Port.Unit", unitBypass.Translation);
					translations.Add("Measurement.Monitor.Unit", unitBypass.Translation);
                
					function.Unpack(reader, translations);
				}
                // Runs after the function has been unpacked, so the port scripts are synchronized
                // with the values just read.
                channelDefinition.SyncPortScripts();

                // Reads data processing, output and auto analysis in the same order Export writes
                // them; parts imported before a failure are not rolled back here.
                dataProcessDefinition.Unpack(reader);
                output.Unpack(reader);
                autoAnalysis.Bound.Unpack(reader, "AutoAnalysis");
            }
            catch (NlsException ex)
            {
                // NLS and system exceptions are rewrapped with the package name; any other
                // exception type passes through unchanged.
                throw new PackageImportFailureException(package.Name, ex);
            }
            catch (SystemException ex)
            {
                throw new PackageImportFailureException(package.Name, ex);
            }
        }


        public override void Export(out Agilent.B1500.Transport.PrimitiveTestSetup package)
        {
            package = new Agilent.B1500.Transport.PrimitiveTestSetup("I/V Sweep");

            // Packs are written in the order Import reads them, with one extra mainframe context
            // parameter first.
            IParameterPack writer = package.CreateTestParameterPack();

            // The mainframe entry is written at index 0 with the fixed model name from
            // GetMainFrameModelName.
            writer.AddParameter("Context.MainFrame", 0, GetMainFrameModelName());

            IvSweepScriptFunction function = this.function.Bound;
            // Channels are assigned without a script context before packing, so the packed table
            // matches the current function.
            channelDefinition.Define(function).AssignChannels();
            channelDefinition.Pack(writer);
            function.Pack(writer);
            dataProcessDefinition.Pack(writer);
            output.Pack(writer);
            autoAnalysis.Bound.Pack(writer, "AutoAnalysis");
        }


        // ResourceLabel support method
        public override ResourceLabelTable CreateResourceLabels()
        {
            // Gathers the resource labels of every channel into one new table after defining the
            // channels against the current function.
            ResourceLabelTable labels = new ResourceLabelTable();
            
            channelDefinition.Define(function.Bound);
            for (int i = 0; i < channelDefinition.Count; ++i)
            {
                channelDefinition[i].PoolResourceLabel(labels);
            }
        
            return labels;
        }


        // Protected methods to override PrimitiveTestSetup or VolatileObject
        protected override void OnSave()
        {
            base.OnSave();

            try
            {
                // A ChannelDefinitionException here is swallowed, so saving goes on even when
                // channels cannot be assigned.
                channelDefinition.Define(function.Bound).AssignChannels();
            }
            catch (ChannelDefinitionException)
            {
            }
        }


        // Protected methods to override PrimitiveTestSetup
        protected override void AssignChannels()
        {
            channelDefinition.Define(function.Bound).AssignChannels();
        }


        // Creates the internal data stream
        protected override TestDataStream CreateTestDataStream()
        {
            IvSweepScriptFunction function = this.function.Bound;
            // Wraps the function's data with the primary sweep's sample count.
            return new TestDataStream(function.GetData(), function.Sweep.Primary.Sweep.SampleCount);
        }

        // Adds channel data to the internal context
        // Primary sweep is a vector with NUMBER_OF_POINTS elements above; 
        // Secondary sweep, if enabled, is a double array with NO_OF_STEPS elements below the primary.
        protected override void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask)
        {
            IvSweepScriptFunction function = this.function.Bound;
            int sample_count = function.Sweep.Primary.Sweep.SampleCount;
            // When the secondary sweep is disabled, step_count is 1, so each datum gets a single
            // step.
            int step_count = function.Sweep.Secondary.Sweep.Enabled ? function.Sweep.Secondary.Sweep.Count : 1;

            string primary = function.Sweep.Primary.Sweep.DatumName;
            string primary_sync = function.Sweep.Primary.Sweep.Synchronous.Enabled ? function.Sweep.Primary.Sweep.Synchronous.DatumName : String.Empty;
            string secondary = function.Sweep.Secondary.Sweep.Enabled ? function.Sweep.Secondary.Sweep.DatumName : String.Empty;

            for (int i = 0; i < chunk.Data.Count; ++i) {

                DatumDescriptor item = chunk.Data[i];

                // Datums listed in the mask are skipped; only the remaining ones are added to the
                // context.
                if (mask.IndexOf(item) < 0) {

                    // Primary and synchronous datums become a single vector of sample_count values
                    // read from the first sample_count rows; rows of later steps are not read.
                    if (item.Name == primary || item.Name == primary_sync) {        // Assume primary sweep

                        IQualifiedDouble[][] values = new IQualifiedDouble[1][];
                        IQualifiedDouble[] v = values[0] = new IQualifiedDouble[sample_count];
                        int bound = chunk.DataSamples.Length;

                        for (int j = 0; j < v.Length; ++j) {
                            // Rows past the end of the chunk are padded with the shared NaN value;
                            // for example, sample_count 3 with 2 rows gives rows 0, 1, then NaN.
                            v[j] = (j < bound) ? chunk.DataSamples[j][i] : nan;
                        }

                        VectorDataType vector = new VectorDataType(new QualifiedDoubleVectorCollection(values), false, true);

                        Constant constant = new Constant(item.Name, vector);
                        internalContext.Add(constant);
                        AddNamedVector(item, vector);

                    }
                    else if (item.Name == secondary) {      // Assume secondary sweep

                        IQualifiedDouble[][] values = new IQualifiedDouble[step_count][];
                        int bound = chunk.DataSamples.Length;

                        for (int j = 0; j < values.Length; ++j) {
                            int k = j * sample_count;
                            // Each step takes one value, read at that step's first row; with
                            // sample_count 3 and step_count 2, rows 0 and 3 are read.
                            values[j] = new IQualifiedDouble[] { (k < bound) ? chunk.DataSamples[k][i] : nan };
                        }

                        VectorDataType vector = new VectorDataType(new QualifiedDoubleVectorCollection(values), true, false);

                        Constant constant = new Constant(item.Name, vector);
                        internalContext.Add(constant);
                        AddNamedVector(item, vector);

                    }
                    else {
                        // Data stream is in form of below: [steps][points].
                        IQualifiedDouble[][] values = new IQualifiedDouble[step_count][];
                        int bound = chunk.DataSamples.Length;

                        for (int j = 0; j < values.Length; ++j) {
    
                            IQualifiedDouble[] v = values[j] = new IQualifiedDouble[sample_count];

                            for (int k = 0; k < v.Length; ++k) {
                                // Row offset is step times sample_count plus point; with
                                // sample_count 3, step_count 2 and 5 rows, step 0 reads rows 0 to
                                // 2, while step 1 reads rows 3 and 4 and ends with NaN for offset
                                // 5.
                                int offset = j * sample_count + k;
                                v[k] = offset < bound ? chunk.DataSamples[offset][i] : nan;
                            }
                        }

                        VectorDataType vector = new VectorDataType(new QualifiedDoubleVectorCollection(values));

                        Constant constant = new Constant(item.Name, vector);
                        internalContext.Add(constant);
                        AddNamedVector(item, vector);
                    }
                }
            }
        }


        protected override IList<string> Summarize()
        {
            return IvSweepTestSetupSummary.Summarize(function.Bound);
        }


        // Private methods - local use only
        private static string GetMainFrameModelName()
        {
            // Returns a fixed model name, the same on every call.
            return "E5270B";
        }


        // Module accessor
        public override void GetSetupInfo(ref SetupInfo info)
        {
            // Fills setup info with the secondary sweep's datum name and values, or sets the
            // values to null when that sweep is disabled.
            SmuSecondarySweepSetup sweep = Function.Sweep.Secondary.Sweep;

            if (sweep.Enabled) {
                info.Var2Name = sweep.DatumName;
                double[] values = new double[(int)sweep.StepCount.Value];
                values[0] = sweep.Start.Value;

                for (int i = 1; i < values.Length; ++i) {
                    // Values step up linearly from Start by StepWidth; Start 0, StepWidth 0.5 and
                    // StepCount 3 give 0, 0.5, 1.0.
                    values[i] = values[i - 1] + sweep.StepWidth.Value;
                }

                info.Var2Values = values;
            }
            else {
                info.Var2Values = null;
            }
        }


        // Constants - private usage
        private static readonly IQualifiedDouble nan = new FullScaleQualifiedDouble(Double.NaN, new InvalidValidityQualifier());
    }
}
