/*
 * Holds the names under which optional sweep index and time-stamp data are reported, validates
 * them, and pushes them into the sweep source and monitor setups they belong to. The abstract base
 * owns the two name fields, the normalisation in VerifySymbol, the duplicate check in Verify and
 * packing under Channel.Index and Channel.Time. Each subclass only binds the names to one pair of
 * source and monitor setup types through SetUpIndexDataSymbol and SetUpTimeStampSymbol. Names are
 * read from the setups at construction, written back when a property is set or a package is
 * unpacked, and re-applied by Associate; clones copy names but not setups.
 */
namespace Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix {
    using System;
    using System.Collections;
    using System.Xml.Serialization;
    using Agilent.B1500.InterOpModels;
    using Agilent.B1500.Scripting;
    using Agilent.B1500.Scripting.ServiceInterface;
    using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives;
    using Agilent.B1500.Test.Methods.ServiceInterface;
    using ServiceInterface = Agilent.B1500.Test.Methods.PrimitiveTest.ServiceInterface;
    using Agilent.B1500.Transport;
    
    [XmlRoot("OptionalDataSymbolDefinitionBase", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public abstract class OptionalDataSymbolDefinitionBase : AutoMarshalByRefObject,
        ServiceInterface.IOptionalDataSymbolDefinition {

        /// <summary>
        /// When set through a property or Unpack the value has passed VerifySymbol: trimmed, with
        /// null or blank turned into the empty string, which means no symbol.
        /// </summary>
        protected string indexDataSymbol;
        protected string timeStampSymbol;

        public abstract object Clone();

        /// <summary>
        /// Called after the field has been assigned, so once it returns the field and the bound
        /// setup hold the same name.
        /// </summary>
        protected abstract void SetUpIndexDataSymbol(string value);

        protected abstract void SetUpTimeStampSymbol(string value);

        protected OptionalDataSymbolDefinitionBase(string indexDataSymbol, string timeStampSymbol)
        {
            this.indexDataSymbol = indexDataSymbol;
            this.timeStampSymbol = timeStampSymbol;
        }
        /// <summary>
        /// Copies only the two names; each subclass decides what happens to its setup references.
        /// </summary>
        protected OptionalDataSymbolDefinitionBase(OptionalDataSymbolDefinitionBase x)
        {
            indexDataSymbol = x.indexDataSymbol;
            timeStampSymbol = x.timeStampSymbol;
        }

        /// <summary>
        /// Virtual so a subclass can report that time stamps are unsupported; the base reports
        /// true.
        /// </summary>
        public virtual bool TimeStampCapable {
            get {
                return true;
            }
        }

        public string IndexDataSymbol {
            get {
                return indexDataSymbol;
            }
            set {
                // VerifySymbol runs first, so an invalid name throws before the field or the setup
                // changes; for example " Vd " is stored and pushed as "Vd".
                SetUpIndexDataSymbol(indexDataSymbol = VerifySymbol(value));
            }
        }

        public string TimeStampSymbol {
            get {
                return timeStampSymbol;
            }
            set {
                SetUpTimeStampSymbol(timeStampSymbol = VerifySymbol(value));
            }
        }

        /// <summary>
        /// Returns the names in use, index first, skipping empty ones. Index "N" with time "T"
        /// gives ["N","T"]; index "" with time "T" gives ["T"]; both "N" throws
        /// DuplicateChannelDataNameException. Two empty names never count as duplicates because the
        /// comparison only runs for a non-empty index name.
        /// </summary>
        public string[] Verify()
        {
            ArrayList list = new ArrayList();

            if (indexDataSymbol.Length > 0) {
                if (indexDataSymbol == timeStampSymbol) {
                    throw new ServiceInterface.DuplicateChannelDataNameException(indexDataSymbol);
                }
                list.Add(indexDataSymbol);
            }

            if (timeStampSymbol.Length > 0) {
                list.Add(timeStampSymbol);
            }

            return (string[]) list.ToArray(typeof(string));
        }

        public void Pack(IParameterPack package)
        {
            // Both names are written at index 0, empty ones included.
            Throw.ForNull(package);

            package.AddParameter("Channel.Index", 0, indexDataSymbol);
            package.AddParameter("Channel.Time", 0, timeStampSymbol);
        }

        public void Unpack(IParameterPack package)
        {
            Parameter parameter;
            string value;

            Throw.ForNull(package);

            // A missing parameter leaves the current name and setup untouched; a present one takes
            // the same verify-then-push path as the property setter.
            if ((parameter = package.Parameters["Channel.Index"]) != null) {
                // Reset before each read so the ref argument is definitely assigned and starts
                // from null.
                value = null;
                parameter.GetValue(ref value);
                SetUpIndexDataSymbol(indexDataSymbol = VerifySymbol(value));
            }

            if ((parameter = package.Parameters["Channel.Time"]) != null) {
                value = null;
                parameter.GetValue(ref value);
                SetUpTimeStampSymbol(timeStampSymbol = VerifySymbol(value));
            }
        }

        /// <summary>
        /// Null or whitespace-only input yields the empty string with no further check; anything
        /// else is trimmed and must pass the user-defined label check, whose failure is rethrown as
        /// InvalidDatumNameException with the trimmed name and the original exception as its cause.
        /// </summary>
        private static string VerifySymbol(string symbol)
        {
            if (symbol == null || (symbol = symbol.Trim()).Length == 0) {
                return string.Empty;
            }
            try {
                IdentifiableScriptObject.AssertLabelAsUserDefinedObject(symbol);
            } catch (InvalidLabelAsUserDefinedObjectException e) {
                throw new InvalidDatumNameException(symbol, e);
            }
            return symbol;
        }
    }

    [XmlRoot("OptionalDataSymbolDefinition", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class OptionalDataSymbolDefinition : OptionalDataSymbolDefinitionBase {

        /// <summary>
        /// Setups that receive the names; either may be null, and then that name is kept only in
        /// this object.
        /// </summary>
        private IvSweepSourceSetup sweep;
        private IvSweepMonitorSetup monitor;

        public OptionalDataSymbolDefinition() :
        this(null, null) {
        }

        /// <summary>
        /// Starts from the names the setups already hold, using the empty string for a missing
        /// setup; these initial names do not go through VerifySymbol.
        /// </summary>
        public OptionalDataSymbolDefinition(IvSweepSourceSetup sweep, IvSweepMonitorSetup monitor) :
        base((sweep == null ? string.Empty : sweep.IndexName), (monitor == null ? string.Empty : monitor.TimeStampName)) {
            this.sweep = sweep;
            this.monitor = monitor;
        }

        /// <summary>
        /// The clone is detached: names are copied but setups are not shared, so setting names on
        /// the clone leaves the original's setups alone until Associate binds new ones.
        /// </summary>
        protected OptionalDataSymbolDefinition(OptionalDataSymbolDefinition x) :
        base(x) {
            sweep = null;
            monitor = null;
        }

        public override object Clone() {
            return new OptionalDataSymbolDefinition(this);
        }

        /// <summary>
        /// Rebinds to new setups and at once writes the stored names into them, replacing any names
        /// those setups held.
        /// </summary>
        public void Associate(IvSweepSourceSetup sweep, IvSweepMonitorSetup monitor) {
            this.sweep = sweep;
            this.monitor = monitor;
            SetUpIndexDataSymbol(indexDataSymbol);
            SetUpTimeStampSymbol(timeStampSymbol);
        }

        protected override void SetUpIndexDataSymbol(string value) {
            if (sweep != null) {
                sweep.IndexName = value;
            }
        }

        protected override void SetUpTimeStampSymbol(string value) {
            if (monitor != null) {
                monitor.TimeStampName = value;
            }
        }
    }


    [XmlRoot("MultiChannelIvSweepOptionalDataSymbolDefinition", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class MultiChannelIvSweepOptionalDataSymbolDefinition : OptionalDataSymbolDefinitionBase {

        private MultiChannelIvSweepSourceSetup sweep;
        private MultiChannelIvSweepMonitorSetup monitor;

        public MultiChannelIvSweepOptionalDataSymbolDefinition() :
        this(null, null) {
        }

        public MultiChannelIvSweepOptionalDataSymbolDefinition(MultiChannelIvSweepSourceSetup sweep, MultiChannelIvSweepMonitorSetup monitor) :
        base((sweep == null ? string.Empty : sweep.IndexName), (monitor == null ? string.Empty : monitor.TimeStampName)) {
            this.sweep = sweep;
            this.monitor = monitor;
        }

        protected MultiChannelIvSweepOptionalDataSymbolDefinition(MultiChannelIvSweepOptionalDataSymbolDefinition x) :
        base(x) {
            sweep = null;
            monitor = null;
        }

        public override object Clone() {
            return new MultiChannelIvSweepOptionalDataSymbolDefinition(this);
        }

        public void Associate(MultiChannelIvSweepSourceSetup sweep, MultiChannelIvSweepMonitorSetup monitor) {
            this.sweep = sweep;
            this.monitor = monitor;
            SetUpIndexDataSymbol(indexDataSymbol);
            SetUpTimeStampSymbol(timeStampSymbol);
        }

        protected override void SetUpIndexDataSymbol(string value) {
            if (sweep != null) {
                sweep.IndexName = value;
            }
        }

        protected override void SetUpTimeStampSymbol(string value) {
            if (monitor != null) {
                monitor.TimeStampName = value;
            }
        }
    }


    [XmlRoot("IvListSweepOptionalDataSymbolDefinition", Namespace = "Agilent.B1500.Test.Methods.PrimitiveTest.LormeTix")]
    public class IvListSweepOptionalDataSymbolDefinition : OptionalDataSymbolDefinitionBase {

        private IvListSweepSourceSetup sweep;
        private IvListSweepMonitorSetup monitor;

        public IvListSweepOptionalDataSymbolDefinition() :
        this(null, null) {
        }

        public IvListSweepOptionalDataSymbolDefinition(IvListSweepSourceSetup sweep, IvListSweepMonitorSetup monitor) :
        base((sweep == null ? string.Empty : sweep.IndexName), (monitor == null ? string.Empty : monitor.TimeStampName)) {
            this.sweep = sweep;
            this.monitor = monitor;
        }

        protected IvListSweepOptionalDataSymbolDefinition(IvListSweepOptionalDataSymbolDefinition x) :
        base(x) {
            sweep = null;
            monitor = null;
        }

        public override object Clone() {
            return new IvListSweepOptionalDataSymbolDefinition(this);
        }

        public void Associate(IvListSweepSourceSetup sweep, IvListSweepMonitorSetup monitor) {
            this.sweep = sweep;
            this.monitor = monitor;
            SetUpIndexDataSymbol(indexDataSymbol);
            SetUpTimeStampSymbol(timeStampSymbol);
        }

        protected override void SetUpIndexDataSymbol(string value) {
            if (sweep != null) {
                sweep.IndexName = value;
            }
        }

        protected override void SetUpTimeStampSymbol(string value) {
            if (monitor != null) {
                monitor.TimeStampName = value;
            }
        }
    }
}
