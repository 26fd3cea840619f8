// Stand-in for the host application: primitive test setup base classes and the host calls into them. Not the real host code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Agilent.B1500.DataModels;
using Agilent.B1500.ObjectModels;
using Agilent.B1500.Test.Methods.ServiceInterface;

namespace Agilent.B1500.Test.Methods.PrimitiveTest
{
    // Base of a primitive test setup. The public methods at the end are the host's calls into it.
    public abstract class PrimitiveTestSetup : VolatileObject
    {
        private readonly PrimitiveTestSetupProfile profile;
        private readonly Dictionary<string, Agilent.B1500.Scripting.VectorDataType> namedVectors = new Dictionary<string, Agilent.B1500.Scripting.VectorDataType>();

        protected OutputDefinition output;
        protected DataProcessDefinition dataProcessDefinition;
        protected Agilent.B1500.Analysis.Methods.AutoAnalysisSetup.Binding autoAnalysis;
        protected InternalScriptContext internalContext;

        protected PrimitiveTestSetup(PrimitiveTestSetupProfile profile)
        {
            Throw.ForNull(profile);
            this.profile = profile;
            output = new OutputDefinition();
            dataProcessDefinition = new DataProcessDefinition();
            autoAnalysis = new Agilent.B1500.Analysis.Methods.AutoAnalysisSetup.Binding();
            internalContext = new InternalScriptContext();
        }

        protected PrimitiveTestSetup(PrimitiveTestSetup x)
        {
            Throw.ForNull(x);
            profile = (PrimitiveTestSetupProfile)x.profile.Clone();
            output = (OutputDefinition)x.output.Clone();
            dataProcessDefinition = (DataProcessDefinition)x.dataProcessDefinition.Clone();
            autoAnalysis = new Agilent.B1500.Analysis.Methods.AutoAnalysisSetup.Binding((Agilent.B1500.Analysis.Methods.AutoAnalysisSetup)x.autoAnalysis.Bound.Clone());
            internalContext = new InternalScriptContext(x.internalContext);
            foreach (KeyValuePair<string, Agilent.B1500.Scripting.VectorDataType> pair in x.namedVectors)
                namedVectors.Add(pair.Key, pair.Value);
        }

        protected abstract Agilent.B1500.Instrumentation.Models.Spa.Functions.IMeasurementFunction BoundFunction { get; }

        [XmlIgnore]
        public virtual Agilent.B1500.Analysis.Methods.AutoAnalysisSetup.Binding AutoAnalysisBinding
        {
            get { return autoAnalysis; }
            set { autoAnalysis = Verify.NotNull(value); }
        }

        // Resets the host-owned parts to their defaults.
        public virtual void Preset()
        {
            output = new OutputDefinition();
            dataProcessDefinition = new DataProcessDefinition();
            autoAnalysis = new Agilent.B1500.Analysis.Methods.AutoAnalysisSetup.Binding();
            internalContext.Clear();
            namedVectors.Clear();
        }

        public abstract void Evaluate(IScriptContext context);

        public abstract void Import(Agilent.B1500.Transport.PrimitiveTestSetup package);

        public abstract void Export(out Agilent.B1500.Transport.PrimitiveTestSetup package);

        public abstract Agilent.B1500.Instrumentation.Models.Generic.Primitives.ServiceInterface.ResourceLabelTable CreateResourceLabels();

        public abstract void GetSetupInfo(ref SetupInfo info);

        protected virtual void OnSave()
        {
        }

        protected abstract void AssignChannels();

        protected abstract TestDataStream CreateTestDataStream();

        protected abstract void AddChannelDataToInternalContext(TestDataChunk chunk, DatumDescriptorSet mask);

        protected virtual IList<string> Summarize()
        {
            return new List<string>();
        }

        // Records a measured vector under its datum name.
        protected void AddNamedVector(DatumDescriptor datum, Agilent.B1500.Scripting.VectorDataType vector)
        {
            Throw.ForNull(datum);
            Throw.ForNull(vector);
            namedVectors[datum.Name] = vector;
        }

        // Exports the setup and writes the package's byte image.
        protected void WritePackageImage(Stream stream)
        {
            Throw.ForNull(stream);
            Agilent.B1500.Transport.PrimitiveTestSetup package;
            Export(out package);
            byte[] image = package.ToBytes();
            stream.Write(image, 0, image.Length);
        }

        // Reads a package's byte image and imports it; a damaged image fails as PackageImportFailureException.
        protected void ReadPackageImage(Stream stream)
        {
            Throw.ForNull(stream);
            Agilent.B1500.Transport.PrimitiveTestSetup package;
            try
            {
                using (MemoryStream buffer = new MemoryStream())
                {
                    stream.CopyTo(buffer);
                    package = Agilent.B1500.Transport.PrimitiveTestSetup.FromBytes(buffer.ToArray());
                }
            }
            catch (SystemException ex)
            {
                throw new Agilent.B1500.Transport.ServiceInterface.PackageImportFailureException("(package image)", ex);
            }
            Import(package);
        }

        // Host call: before the setup is saved.
        public void Save()
        {
            OnSave();
        }

        // Host call: before a measurement starts.
        public void AssignChannelsForMeasurement()
        {
            AssignChannels();
        }

        // Host call: describes the data the measurement will produce.
        public TestDataStream OpenDataStream()
        {
            return CreateTestDataStream();
        }

        // Host call: hands measured data to the setup; datums in the mask are skipped.
        public void PourData(TestDataChunk chunk, DatumDescriptorSet mask)
        {
            Throw.ForNull(chunk);
            AddChannelDataToInternalContext(chunk, mask ?? new DatumDescriptorSet());
        }

        // Host call: one-line summaries of the setup.
        public IList<string> GetSummary()
        {
            return Summarize();
        }

        // The measured vectors by datum name, as the setup recorded them.
        [XmlIgnore]
        public IDictionary<string, Agilent.B1500.Scripting.VectorDataType> NamedVectors
        {
            get { return namedVectors; }
        }
    }

    // Base of a provider that creates test setup plug-ins.
    public abstract class PrimitiveTestSetupPluginProvider : ICloneable
    {
        protected PrimitiveTestSetupPluginProvider()
        {
        }

        protected PrimitiveTestSetupPluginProvider(PrimitiveTestSetupPluginProvider x)
        {
            Throw.ForNull(x);
        }

        public abstract object Clone();

        public abstract ITestSetupPlugin CreateTestSetupPlugin();

        public abstract bool CanCreate(ITestSetupPlugin plugin);

        protected abstract TestProfile GetTestProfile();
    }

    // Base of a test setup profile.
    public abstract class PrimitiveTestSetupProfile : ICloneable
    {
        private readonly TestProfile testProfile;

        protected PrimitiveTestSetupProfile(TestProfile testProfile)
        {
            Throw.ForNull(testProfile);
            this.testProfile = testProfile;
        }

        protected PrimitiveTestSetupProfile(PrimitiveTestSetupProfile x)
        {
            Throw.ForNull(x);
            testProfile = x.testProfile;
        }

        public abstract object Clone();
    }

    // Base of a test setup summary.
    public class PrimitiveTestSetupSummary
    {
    }
}
