/*
 * Defines an I/V list-sweep primitive test. IvListSweepTestSetup owns a script function and a
 * channel definition tied to it, and carries them through script evaluation, package import and
 * export, saving, and reshaping of read-back data into named vectors. IvListSweepTimingScript adds
 * script strings for hold and delay timing, and packs either the script or the value; delay tables
 * travel as zipped, binary-serialized arrays. Two plugin providers create setups with the global
 * context and recognise their own setup type. Callers re-bind the channel definition with
 * Define(function) before using its channels.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Serialization;
using Agilent.B1500.Compression.Zip;
using Agilent.B1500.DataModels;
using Agilent.B1500.Instrumentation.Models.LormeTix.Functions;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface;
using Agilent.B1500.Instrumentation.Models.Spa.Primitives.ServiceInterface;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.Nls;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Scripting;
using Agilent.B1500.Test.Methods;
using Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
using Agilent.B1500.Test.Methods.ServiceInterface;
using Agilent.B1500.Transport;
using Agilent.B1500.Transport.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    [Guid("192A554F-F7C0-43D4-A4AD-4D0789982AB5")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [XmlRoot("IvListSweepTestSetup", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class IvListSweepTestSetup : PrimitiveTestSetup, IIvListSweepTestSetup
    {
        #region Private Fields

        /// <summary>
        /// Filler for points the readback did not reach: a NaN with an invalid-validity qualifier.
        /// It keeps vector shapes fixed while marking the missing samples.
        /// </summary>
        private static readonly IQualifiedDouble nan = new FullScaleQualifiedDouble(double.NaN, new InvalidValidityQualifier());

        private IvListSweepScriptFunction function;
        /// <summary>
        /// Built from function and re-bound with Define(function) before channels are assigned,
        /// packed or unpacked, so the two fields are kept as a pair.
        /// </summary>
        private IvListSweepChannelDefinition channelDefinition;
        #endregion

        #region Construction

        public IvListSweepTestSetup() : base(new IvListSweepTestSetupProfile())
        {
            // Builds the function from the global context; the context constructor below uses
            // CreateMinimum instead.
            function = new IvListSweepScriptFunction(Setup.GlobalContext);
            channelDefinition = new IvListSweepChannelDefinition(Setup.GlobalContext, function);
        }

        public IvListSweepTestSetup(ISetupContext context) : base(new IvListSweepTestSetupProfile())
        {
            // A null context throws here, before any field is set.
            Throw.ForNull(context);

            function = IvListSweepScriptFunction.CreateMinimum(context);
            channelDefinition = new IvListSweepChannelDefinition(context, function);
        }

        protected IvListSweepTestSetup(IvListSweepTestSetup x) : base(x)
        {
            function = (IvListSweepScriptFunction)x.function.Clone();
            channelDefinition = (IvListSweepChannelDefinition)x.channelDefinition.Clone();

            // Binds the cloned channel definition to this instance's own cloned function, so the
            // pair stays consistent within the copy.
            channelDefinition.Define(function);
        }
        #endregion

        #region IIvListSweepTestSetup Members

        [XmlIgnore]
        IIvListSweepScriptFunction IIvListSweepTestSetup.Function
        {
            get { return function; }
        }

        [XmlIgnore]
        public IvListSweepScriptFunction Function
        {
            get { return function; }
        }

        [XmlIgnore]
        IIvListSweepChannelDefinition IIvListSweepTestSetup.ChannelDefinition
        {
            // Each read re-binds the definition to the current function before returning it.
            get { return channelDefinition.Define(function); }
        }

        [XmlIgnore]
        IOptionalDataSymbolDefinition IIvListSweepTestSetup.OptionalDataSymbolDefinition
        {
            get { return channelDefinition.OptDataSymDef; }
        }
        #endregion

        #region PrimitiveTestSetup (Overrides)

        protected override Agilent.B1500.Instrumentation.Models.Spa.Functions.IMeasurementFunction BoundFunction
        {
            get { return function; }
        }

        /// <summary>
        /// Carries the whole setup as a byte image through WritePackageImage and ReadPackageImage.
        /// Without XmlIgnore it is XML-serialized, as base64 text for byte[]. A null assignment
        /// returns at once and leaves the setup unchanged.
        /// </summary>
        public byte[] PackageIO
        {
            get
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    WritePackageImage(stream);
                    return stream.ToArray();
                }
            }
            set
            {
                if (value == null) return;

                using (MemoryStream stream = new MemoryStream(value))
                {
                    ReadPackageImage(stream);
                }
            }
        }

        [XmlIgnore]
        public override Agilent.B1500.Analysis.Methods.AutoAnalysisSetup.Binding AutoAnalysisBinding { get { return null; } set { } }

        public override object Clone()
        {
            return new IvListSweepTestSetup(this);
        }

        public override void Preset()
        {
            base.Preset();
            // The base preset runs first, then the function is preset against the global context.
            function.Preset(Setup.GlobalContext);
        }

        public override void Evaluate(IScriptContext context)
        {
            // Order matters: channels are assigned from the context before the function evaluates,
            // and output evaluates last.
            channelDefinition.Define(function).AssignChannels(context);
            function.Evaluate(context);
            output.Evaluate(context);
        }

        public override void Import(Agilent.B1500.Transport.PrimitiveTestSetup package)
        {
            Throw.ForNull(package);
            try
            {
                IParameterPack paramPack = package.CreateTestParameterPack();

                // Channel assignments are unpacked first, so the bypass below can translate unit
                // references that the function's parameters carry.
                channelDefinition.Define(function).Unpack(paramPack);
                // While the bypass is alive, port and monitor unit names in the pack are
                // translated through it; the using block disposes it as soon as the function is
                // unpacked.
                using (IvListSweepChannelUnitBypass bypass = new IvListSweepChannelUnitBypass(channelDefinition))
                {
                    var tset = new TranslationSet();
                    tset.Add("Measurement.Port.Unit", bypass.Translation);
                    tset.Add("Measurement.Monitor.Unit", bypass.Translation);

                    function.Unpack(paramPack, tset);
                }
                // Brings the port scripts in line with the just-unpacked function.
                channelDefinition.SyncPortScripts();

                // Data processing, output and auto-analysis settings are unpacked from the same
                // parameter pack after the measurement part.
                dataProcessDefinition.Unpack(paramPack);
                output.Unpack(paramPack);
                autoAnalysis.Bound.Unpack(paramPack, "AutoAnalysis");
            }
            catch (NlsException exn)
            {
                // NlsException and SystemException are wrapped with the package name; other
                // exception types propagate unchanged.
                throw new PackageImportFailureException(package.Name, exn);
            }
            catch (SystemException exn)
            {
                throw new PackageImportFailureException(package.Name, exn);
            }
        }

        public override void Export(out Agilent.B1500.Transport.PrimitiveTestSetup package)
        {
            package = new Agilent.B1500.Transport.PrimitiveTestSetup("I/V List Sweep");
            IParameterPack pack = package.CreateTestParameterPack();

            // Channels are assigned without a script context and then packed, so the package
            // records the current assignment.
            channelDefinition.Define(function).AssignChannels();
            channelDefinition.Pack(pack);

            function.Pack(pack);
            dataProcessDefinition.Pack(pack);
            output.Pack(pack);
            autoAnalysis.Bound.Pack(pack, "AutoAnalysis");
        }

        public override Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceLabelTable CreateResourceLabels()
        {
            Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceLabelTable resourceLabels = new Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceLabelTable();
            // Every channel adds its labels into one shared table.
            for (int i = 0; i < channelDefinition.Count; i++)
            {
                channelDefinition[i].PoolResourceLabel(resourceLabels);
            }
            return resourceLabels;
        }

        #endregion

        #region PrimitiveTestSetup Members (Overrides)

        protected override void OnSave()
        {
            base.OnSave();
            // A ChannelDefinitionException is swallowed, so a failed channel assignment does not
            // stop the save.
            try { channelDefinition.AssignChannels(); }
            catch (ChannelDefinitionException) { }
        }

        protected override void AssignChannels()
        {
            channelDefinition.AssignChannels();
        }

        protected override TestDataStream CreateTestDataStream()
        {
            // The primary sweep's point count sets the stream's chunking.
            return new TestDataStream(function.GetData(), function.Sweep.Primary.Count);
        }

        /// <summary>
        /// Reshapes flat samples, stored secondary-major at index j * primaryPoints + k, into one
        /// vector per datum. Each vector is added both to the internal context and as a named
        /// vector. Example with 3 primary and 2 secondary points and 4 samples: a primary variable
        /// gets the row [s0, s1, s2]; the secondary variable gets rows [s0] and [s3]; any other
        /// datum gets [s0, s1, s2] and [s3, nan, nan].
        /// </summary>
        protected override void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask)
        {
            int primaryPoints = function.Sweep.Primary.Count;
            // With the secondary sweep disabled, every datum gets a single row.
            int secondaryPoints = function.Sweep.Secondary.Sweep.Enabled ? function.Sweep.Secondary.Sweep.Count : 1;

            StringCollection primaryVarNames = new StringCollection();
            // A datum counts as a primary variable if its name matches the DatumName of any member
            // of the primary sequence.
            for (int i = 0; i < function.Sweep.Primary.Sequence.Count; i++)
            {
                primaryVarNames.Add(function.Sweep.Primary.Sequence[i].Sweep.DatumName);
            }
            string secondaryVarName = function.Sweep.Secondary.Sweep.Enabled ? function.Sweep.Secondary.Sweep.DatumName : string.Empty;

            for (int i = 0; i < chunk.Data.Count; i++)
            {
                DatumDescriptor descr = chunk.Data[i];
                // Descriptors found in the mask are skipped.
                if (mask.IndexOf(descr) >= 0) continue;

                if (primaryVarNames.Contains(descr.Name))
                {
                    IQualifiedDouble[][] array2D = new IQualifiedDouble[1][];
                    IQualifiedDouble[] xline = array2D[0] = new IQualifiedDouble[primaryPoints];
                    int readbackCount = chunk.DataSamples.Length;
                    for (int j = 0; j < xline.Length; j++)
                    {
                        // Only the first primaryPoints samples are used, which is the first
                        // secondary step; missing ones become nan.
                        xline[j] = (j < readbackCount ? chunk.DataSamples[j][i] : nan);
                    }
                    VectorDataType vector = new VectorDataType(new QualifiedDoubleVectorCollection(array2D), false, true);

                    internalContext.Add(new Constant(descr.Name, vector));
                    AddNamedVector(descr, vector);
                }
                else if (descr.Name == secondaryVarName)
                {
                    IQualifiedDouble[][] array2D = new IQualifiedDouble[secondaryPoints][];
                    int readbackCount = chunk.DataSamples.Length;
                    for (int j = 0; j < array2D.Length; j++)
                    {
                        // Takes the first sample of each secondary step, for example indices 0, 3
                        // and 6 when there are 3 primary points.
                        int k = j * primaryPoints;
                        array2D[j] = new IQualifiedDouble[] { (k < readbackCount ? chunk.DataSamples[k][i] : nan) };
                    }
                    VectorDataType vector = new VectorDataType(new QualifiedDoubleVectorCollection(array2D), true, false);

                    internalContext.Add(new Constant(descr.Name, vector));
                    AddNamedVector(descr, vector);
                }
                else
                {
                    IQualifiedDouble[][] array2D = new IQualifiedDouble[secondaryPoints][];
                    int readbackCount = chunk.DataSamples.Length;
                    for (int j = 0; j < array2D.Length; j++)
                    {
                        IQualifiedDouble[] yline = array2D[j] = new IQualifiedDouble[primaryPoints];
                        for (int k = 0; k < yline.Length; k++)
                        {
                            // For row j, column k, the index is j * primaryPoints + k; indices at
                            // or past the readback count give nan.
                            int l = j * primaryPoints + k;
                            yline[k] = (l < readbackCount ? chunk.DataSamples[l][i] : nan);
                        }
                    }
                    VectorDataType vector = new VectorDataType(new QualifiedDoubleVectorCollection(array2D));

                    internalContext.Add(new Constant(descr.Name, vector));
                    AddNamedVector(descr, vector);
                }
            }
        }

        public override void GetSetupInfo(ref SetupInfo info)
        {
            // Var2Name is only written when the secondary sweep is enabled; otherwise it keeps
            // whatever the caller passed in.
            SmuSecondaryListSweepSetup secondarySetup = Function.Sweep.Secondary.Sweep;
            if (secondarySetup.Enabled)
            {
                info.Var2Name = secondarySetup.DatumName;
                double[] values = new double[secondarySetup.Count];
                for (int i = 0; i < values.Length; i++)
                {
                    // Values come from the first source of the secondary sweep only.
                    values[i] = secondarySetup.Sources[0][i];
                }
                info.Var2Values = values;
            }
            else
            {
                info.Var2Values = null;
            }
        }
        #endregion
    }

    [Guid("9FB5E17B-9387-43B1-B2C3-638439C28EF2")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [XmlRoot("IvListSweepTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class IvListSweepTestSetupPluginProvider : PrimitiveTestSetupPluginProvider
    {
        #region Private Field

        /// <summary>
        /// One profile instance is shared by every provider of this type.
        /// </summary>
        private static readonly IvListSweepTestProfile testProfile = new IvListSweepTestProfile();

        #endregion

        #region Construction
        public IvListSweepTestSetupPluginProvider()
        {
        }

        protected IvListSweepTestSetupPluginProvider(IvListSweepTestSetupPluginProvider x) : base(x)
        {
        }
        #endregion

        #region IvListSweepTestSetupPluginProvider Members (Overrides)

        public override object Clone()
        {
            return new IvListSweepTestSetupPluginProvider(this);
        }

        public override ITestSetupPlugin CreateTestSetupPlugin()
        {
            // New setups start from the global context.
            return new TestSetupPlugin(new IvListSweepTestSetup(Setup.GlobalContext));
        }

        public override bool CanCreate(ITestSetupPlugin plugin)
        {
            // A null plugin gives false instead of throwing.
            return plugin != null && plugin.TestSetup is IvListSweepTestSetup;
        }
        #endregion

        #region PrimitiveTestSetupPluginProvider Members (Overrides)

        protected override TestProfile GetTestProfile()
        {
            return testProfile;
        }
        #endregion
    }

    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [Guid("9C803B21-24B2-4A2D-957E-262E4C17C332")]
    [XmlRoot("IvListSweepTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class IvListSweepTestSetupProfile : PrimitiveTestSetupProfile
    {
        #region Construction
        /// <summary>
        /// Each setup profile builds its own IvListSweepTestProfile.
        /// </summary>
        public IvListSweepTestSetupProfile() : base(new IvListSweepTestProfile())
        {
        }

        protected IvListSweepTestSetupProfile(IvListSweepTestSetupProfile x) : base(x)
        {
        }
        #endregion

        #region PrimitiveTestSetupProfile Members (Overrides)

        public override object Clone()
        {
            return new IvListSweepTestSetupProfile(this);
        }
        #endregion
    }

    [XmlRoot("IvListSweepTimingScript", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class IvListSweepTimingScript : IvListSweepTimingSetup, IIvListSweepTimingScript
    {
        #region Private Fields

        private string holdTimeScript;

        private string delayTimeScript;
        private string delayTimeSclrScript;
        #endregion

        #region Construction

        /// <summary>
        /// Built on a NullSetupContext, and every script starts null, meaning the plain values
        /// apply.
        /// </summary>
        public IvListSweepTimingScript() : base(new NullSetupContext())
        {
            holdTimeScript = null;

            delayTimeScript = null;
            delayTimeSclrScript = null;
        }

        protected IvListSweepTimingScript(IvListSweepTimingScript x) : base(x)
        {
            holdTimeScript = x.holdTimeScript;

            delayTimeScript = x.delayTimeScript;
            delayTimeSclrScript = x.delayTimeSclrScript;
        }
        #endregion

        #region IHoldTimeScript Members

        [XmlIgnore]
        public override IQualifiedDouble HoldTime
        {
            get { return base.HoldTime; }
            // A directly assigned value drops the hold script so evaluation will not replace it.
            set { base.HoldTime = value; holdTimeScript = null; }
        }

        [XmlIgnore]
        public string HoldTimeScript
        {
            get { return holdTimeScript; }
            set { holdTimeScript = value; }
        }
        #endregion

        #region IDelayTimeScript Members

        [XmlIgnore]
        public override QualifiedDoubleTable DelayTime
        {
            get { return base.DelayTime; }
            // Same rule as HoldTime: a direct assignment clears the delay script.
            set { base.DelayTime = value; delayTimeScript = null; }
        }

        [XmlIgnore]
        public string DelayTimeScript
        {
            get { return delayTimeScript; }
            set { delayTimeScript = value; }
        }

        public override IQualifiedDouble DelayTimeSclr
        {
            get { return base.DelayTimeSclr; }
            // A direct assignment clears the scalar delay script.
            set { base.DelayTimeSclr = value; delayTimeSclrScript = null; }
        }

        public string DelayTimeSclrScript
        {
            get { return delayTimeSclrScript; }
            set { delayTimeSclrScript = value; }
        }
        #endregion

        public override object Clone()
        {
            return new IvListSweepTimingScript(this);
        }

        #region IIvListSweepTimingScript Members

        public void Evaluate(IScriptContext context)
        {
            Throw.ForNull(context);

            // Hold time is evaluated first, then delay time; a failing script throws and stops the
            // remaining evaluation.
            EvaluateHoldTimeScript(context);

            EvaluateDelayTimeScript(context);
        }
        #endregion

        #region IPackable Members

        public void Pack(IParameterPack package)
        {
            Throw.ForNull(package);

            // A script, when present, is packed in place of the numeric value under the same
            // parameter name and index 0.
            if (HoldTimeScript != null) package.AddParameter("Measurement.Timing.Hold", 0, HoldTimeScript);
            else package.AddParameter("Measurement.Timing.Hold", 0, HoldTime.Value);

            if (DelayTimeScript != null) package.AddParameter("Measurement.Timing.Delay", 0, DelayTimeScript);
            else
            {
                using (MemoryStream xzip = new MemoryStream())
                {
                    using (MemoryStream unzip = new MemoryStream())
                    {
                        // Only the first row of DelayTime is serialized; Unpack reads it back as a
                        // double[].
                        new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter().Serialize(unzip, DelayTime[0]);
                        // Rewound so the compressor reads the serialized bytes from the start.
                        unzip.Position = 0;
                        // The parameter name is also the entry name inside the zip, and Unpack
                        // looks it up by that name.
                        new ZipCompressor().Compress(unzip, xzip, "Measurement.Timing.Delay");
                    }
                    package.AddParameter("Measurement.Timing.Delay", 0, xzip.ToArray());
                }
            }
        }

        /// <summary>
        /// Mirrors Pack. A missing parameter leaves its field unchanged. A string value becomes the
        /// script; otherwise the value is read as a number, or as zipped bytes for the delay.
        /// </summary>
        public void Unpack(IParameterPack package)
        {
            Throw.ForNull(package);
            Parameter par;

            par = package.Parameters["Measurement.Timing.Hold"];
            if (par != null)
            {
                string script = null;
                par.GetValue(ref script);
                if (script != null)
                {
                    HoldTimeScript = script;
                }
                else
                {
                    // The current hold time is passed in as the starting value of the ref
                    // argument.
                    double l_value = HoldTime.Value;
                    par.GetValue(ref l_value);
                    // Assigning through the property setter also clears any hold script.
                    HoldTime = new FullScaleQualifiedDouble(l_value);
                }
            }

            par = package.Parameters["Measurement.Timing.Delay"];
            if (par != null)
            {
                string script = null;
                par.GetValue(ref script);
                if (script != null)
                {
                    DelayTimeScript = script;
                }
                else
                {
                    // The read starts from an empty array, then decompression and deserialization
                    // follow.
                    byte[] xzip = new byte[0];
                    par.GetValue(ref xzip);

                    using (MemoryStream zstream = new MemoryStream(xzip))
                    {
                        using (MemoryStream unzip = new MemoryStream())
                        {
                            new ZipCompressor().Decompress(zstream, "Measurement.Timing.Delay", unzip);
                            unzip.Position = 0;
                            System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                            // The binder allows only double[]; any other type name in the stream
                            // throws SerializationException.
                            formatter.Binder = new DoubleArrayBinder();
                            // The array becomes a one-row table with a default QualifiedDouble,
                            // and the setter clears the delay script.
                            DelayTime = new QualifiedDoubleTable((double[])formatter.Deserialize(unzip), new QualifiedDouble());
                        }
                    }
                }
            }
        }
        #endregion

        #region Private Members

        QualifiedDoubleTable Convert(IQualifiedDoubleVectorCollection source)
        {
            // Wraps the first row of the collection as a table, the same shape Pack and Unpack
            // use.
            return new QualifiedDoubleTable(GetDoubleArray(source), new QualifiedDouble());
        }

        double[] GetDoubleArray(IQualifiedDoubleVectorCollection source)
        {
            // Only row 0 is read, and each value is stripped of its qualifier.
            IQualifiedDouble[] array1D = source[0];
            double[] array = new double[array1D.Length];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = array1D[i].Value;
            }
            return array;
        }

        void EvaluateHoldTimeScript(IScriptContext context)
        {
            if (holdTimeScript != null)
            {
                // Writing through base.HoldTime keeps holdTimeScript, so it is evaluated again
                // next time.
                try { base.HoldTime = context.EvaluateAsNumeric(holdTimeScript); }
                catch (NonNumericScriptException) { throw; }
            }
        }

        void EvaluateDelayTimeScript(IScriptContext context)
        {
            if (delayTimeScript != null)
            {
                // The vector result goes through Convert, which keeps only its first row; writing
                // through base.DelayTime keeps the script.
                try { base.DelayTime = Convert(context.EvaluateAsNumericVector(delayTimeScript)); }
                catch (NonNumericVectorScriptException) { throw; }
            }
        }

        private sealed class DoubleArrayBinder : System.Runtime.Serialization.SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                // Compares the full type name only; the assembly name is ignored.
                if (typeName == typeof(double[]).FullName) return typeof(double[]);
                throw new System.Runtime.Serialization.SerializationException(typeName);
            }
        }
        #endregion
    }

    [XmlRoot("IvSweepTestSetupPluginProvider", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    [Guid("48D22DA0-0588-4F0B-AC9C-08E98C3B8031")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    public class IvSweepTestSetupPluginProvider : PrimitiveTestSetupPluginProvider
    {
        #region Private Field

        /// <summary>
        /// One profile instance is shared by every provider of this type.
        /// </summary>
        private static readonly IvSweepTestProfile testProfile = new IvSweepTestProfile();

        #endregion

        #region Construction
        public IvSweepTestSetupPluginProvider()
        {
        }

        protected IvSweepTestSetupPluginProvider(IvSweepTestSetupPluginProvider x) : base(x)
        {
        }
        #endregion

        #region IvSweepTestSetupPluginProvider Members (Overrides)

        public override object Clone()
        {
            return new IvSweepTestSetupPluginProvider(this);
        }

        public override ITestSetupPlugin CreateTestSetupPlugin()
        {
            // New setups start from the global context.
            return new TestSetupPlugin(new IvSweepTestSetup(Setup.GlobalContext));
        }

        public override bool CanCreate(ITestSetupPlugin plugin)
        {
            // A null plugin gives false, and any plugin holding an IvSweepTestSetup matches.
            return plugin != null && plugin.TestSetup is IvSweepTestSetup;
        }
        #endregion

        #region PrimitiveTestSetupPluginProvider Members (Overrides)

        protected override TestProfile GetTestProfile()
        {
            return testProfile;
        }
        #endregion
    }
}
