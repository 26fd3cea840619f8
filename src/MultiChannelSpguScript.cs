/*
 * Exposes a multi-channel SPGU setup through the scripting service interface, while all setup
 * state stays in MultiChannelSpguSetup. Each sub-script accessor of the interface returns null,
 * and Evaluate, Pack and Unpack only reject a null argument without reading or changing anything.
 * Clone goes through the protected copy constructor, so the copy keeps this type.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix {
    using System;
    using System.Xml.Serialization;

    using Agilent.B1500.DataModels;
    using Agilent.B1500.InterOpModels;
    using Agilent.B1500.Scripting;
    using Agilent.B1500.Scripting.ServiceInterface;
    using Agilent.B1500.Transport;

    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;

    using Agilent.B1500.Test.Methods;
    using ServiceInterface = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;

    public class MultiChannelSpguScript : MultiChannelSpguSetup, ServiceInterface.IMultiChannelSpguScript {

        /// <summary>
        /// Supplies a NullSetupContext so an instance can be built without a live context, then
        /// chains to the context overload below.
        /// </summary>
        public MultiChannelSpguScript() :
        this(new NullSetupContext()) {
        }

        public MultiChannelSpguScript(ISetupContext context) :
        base(context) {
        }

        /// <summary>
        /// Delegates the whole copy to the base; this type adds no fields of its own.
        /// </summary>
        protected MultiChannelSpguScript(MultiChannelSpguScript x) :
        base(x) {
        }

        /// <summary>
        /// These accessors are explicit interface members, so they are reached only through the
        /// interface, and they always return null, so callers must check before using them.
        /// </summary>
        ServiceInterface.ISpguRunControlScript ServiceInterface.IMultiChannelSpguScript.RunControl {
            get {
                return null;
            }
        }

        ServiceInterface.IMultiChannelSpguLoadScript ServiceInterface.IMultiChannelSpguScript.Load {
            get {
                return null;
            }
        }

        ServiceInterface.IMultiChannelSpguPulseScript ServiceInterface.IMultiChannelSpguScript.Pulse {
            get {
                return null;
            }
        }

        ServiceInterface.IMultiChannelSpguAlwgScript ServiceInterface.IMultiChannelSpguScript.Alwg {
            get {
                return null;
            }
        }

        ServiceInterface.IMultiChannelSpguOutputImpedanceScript ServiceInterface.IMultiChannelSpguScript.OutputImpedance {
            get {
                return null;
            }
        }

        //---------- ICloneable members -------------------------------
        public override object Clone() {
            return new MultiChannelSpguScript(this);
        }
        
        //---------- IScript members ----------------------------------
        public void Evaluate(IScriptContext context) {
            // Apart from the null check, evaluation leaves the setup unchanged.
            Throw.ForNull(context);
        }

        //---------- IPackable members --------------------------------
        public void Pack(IParameterPack package) {
            // No parameters are written here or read in Unpack; a null package still throws in
            // both.
            Throw.ForNull(package);
        }

        public void Unpack(IParameterPack package) {
            Throw.ForNull(package);
        }
    }
}
