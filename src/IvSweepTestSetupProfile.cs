/*
 * Holds the profile for the I/V sweep test setup. The default constructor builds it around a new
 * IvSweepTestProfile, and Clone copies it through the protected copy constructor. It is the
 * profile that IvSweepTestSetup passes to its base class.
 */
using System;
using System.Runtime.InteropServices;
using System.Xml.Serialization;

using Agilent.B1500.Instrumentation.Models.LormeTix.Intrinsics;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
using Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix;
using Agilent.B1500.DataModels;
using Agilent.B1500.Library;
using Agilent.B1500.Library.ServiceInterface;
using Agilent.B1500.ObjectModels;


namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix
{
    [Guid("AC7CEF00-0B23-49C4-A9CA-DD60C99C269A")]
    [FunctionModule(typeof(CodeModule), typeof(DataModule), typeof(PrivateProfile), ModificationControl = false)]
    [XmlRoot("IvSweepTestSetupProfile", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")] 
    public class IvSweepTestSetupProfile : PrimitiveTestSetupProfile
    {
        /// <summary>
        /// Hands a new IvSweepTestProfile to the base profile.
        /// </summary>
        public IvSweepTestSetupProfile()
            : base(new IvSweepTestProfile())
        {
        }

        protected IvSweepTestSetupProfile(IvSweepTestSetupProfile x)
            : base(x)
        {
        }

        /// <summary>
        /// Returns a profile of this same type, so cloning through the base type keeps it an
        /// IvSweepTestSetupProfile.
        /// </summary>
        public override object Clone()
        {
            return new IvSweepTestSetupProfile(this);
        }
    }
}
