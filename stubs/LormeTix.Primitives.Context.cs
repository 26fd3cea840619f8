// Stand-in for the host application: LormeTix setup context, setup sequences, channel unit setups and their providers. Not the real host code.
using System;
using System.Collections.Generic;
using Agilent.B1500.Instrumentation.Models.LormeTix.Primitives.ServiceInterface;

namespace Agilent.B1500.Instrumentation.Models.LormeTix.Primitives
{
    // The instrument configuration a setup is built for.
    public interface ISetupContext
    {
    }

    // A context without instrument: setups built on it take their defaults.
    public class NullSetupContext : ISetupContext
    {
        public NullSetupContext()
        {
        }
    }

    // Access to the application-wide setup context.
    public static class Setup
    {
        private static readonly ISetupContext globalContext = new NullSetupContext();

        public static ISetupContext GlobalContext
        {
            get { return globalContext; }
        }
    }

    // Ordered list of setups; the copy constructor deep-copies the items through their Clone.
    public abstract class SetupSequence : ICloneable
    {
        private readonly List<ICloneable> items = new List<ICloneable>();

        protected SetupSequence()
        {
        }

        protected SetupSequence(SetupSequence x)
        {
            foreach (ICloneable item in x.items)
                items.Add((ICloneable)item.Clone());
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void RemoveAt(int index)
        {
            items.RemoveAt(index);
        }

        public void Clear()
        {
            items.Clear();
        }

        public abstract object Clone();

        protected ICloneable GetItem(int index)
        {
            return items[index];
        }

        protected void AddItem(ICloneable item)
        {
            if (item == null)
                throw new ArgumentNullException("item");
            items.Add(item);
        }

        // Replaces all items by the non-null entries of the array (null clears).
        protected void ReplaceItems(ICloneable[] setups)
        {
            items.Clear();
            if (setups == null)
                return;
            foreach (ICloneable item in setups)
                if (item != null)
                    items.Add(item);
        }

        protected T[] ItemsAs<T>() where T : class
        {
            T[] array = new T[items.Count];
            for (int i = 0; i < array.Length; i++)
                array[i] = (T)items[i];
            return array;
        }
    }

    // ---------- bias ----------

    // A channel unit forcing a constant output.
    public abstract class ChannelUnitBiasSetup : ICloneable
    {
        public abstract object Clone();
    }

    // Creates the bias setup of one kind of unit; returns null for units it does not handle.
    public abstract class ChannelUnitBiasSetupProvider
    {
        protected internal abstract ChannelUnitBiasSetup Create(ISetupContext context, SmuDescriptor smu);
    }

    // Providers asked in turn: the first non-null setup wins.
    public abstract class ChannelUnitBiasSetupProviderSet
    {
        protected abstract ChannelUnitBiasSetupProvider[] GetProviders();

        public ChannelUnitBiasSetup Create(ISetupContext context, SmuDescriptor smu)
        {
            ChannelUnitBiasSetupProvider[] providers = GetProviders();
            if (providers == null)
                return null;
            foreach (ChannelUnitBiasSetupProvider provider in providers) {
                ChannelUnitBiasSetup setup = provider == null ? null : provider.Create(context, smu);
                if (setup != null)
                    return setup;
            }
            return null;
        }
    }

    public abstract class BiasSetupSequence : SetupSequence
    {
        private readonly ChannelUnitBiasSetupProviderSet providers;

        protected BiasSetupSequence(ChannelUnitBiasSetupProviderSet providers)
        {
            if (providers == null)
                throw new ArgumentNullException("providers");
            this.providers = providers;
        }

        protected BiasSetupSequence(ChannelUnitBiasSetup[] setups, ChannelUnitBiasSetupProviderSet providers)
            : this(providers)
        {
            ReplaceItems(setups);
        }

        protected BiasSetupSequence(BiasSetupSequence x)
            : base(x)
        {
            providers = x.providers;
        }

        public ChannelUnitBiasSetup this[int index]
        {
            get { return (ChannelUnitBiasSetup)GetItem(index); }
        }

        public void Add(ChannelUnitBiasSetup setup)
        {
            AddItem(setup);
        }

        // Creates the setup for the unit through the provider set, appends it and returns it.
        public ChannelUnitBiasSetup Add(ISetupContext context, SmuDescriptor smu)
        {
            ChannelUnitBiasSetup setup = providers.Create(context, smu);
            if (setup == null)
                throw new ArgumentException(string.Format("No bias setup is provided for {0}.", smu), "smu");
            AddItem(setup);
            return setup;
        }

        public virtual ChannelUnitBiasSetup[] SetupSequenceIO
        {
            get { return ItemsAs<ChannelUnitBiasSetup>(); }
            set { ReplaceItems(value); }
        }
    }

    // ---------- monitor ----------

    // A channel unit that only measures.
    public abstract class ChannelUnitMonitorSetup : ICloneable
    {
        public abstract object Clone();
    }

    public abstract class ChannelUnitMonitorSetupProvider
    {
        protected internal abstract ChannelUnitMonitorSetup Create(ISetupContext context, SmuDescriptor smu);
    }

    public abstract class ChannelUnitMonitorSetupProviderSet
    {
        protected abstract ChannelUnitMonitorSetupProvider[] GetProviders();

        public ChannelUnitMonitorSetup Create(ISetupContext context, SmuDescriptor smu)
        {
            ChannelUnitMonitorSetupProvider[] providers = GetProviders();
            if (providers == null)
                return null;
            foreach (ChannelUnitMonitorSetupProvider provider in providers) {
                ChannelUnitMonitorSetup setup = provider == null ? null : provider.Create(context, smu);
                if (setup != null)
                    return setup;
            }
            return null;
        }
    }

    public abstract class MonitorSetupSequence : SetupSequence
    {
        private readonly ChannelUnitMonitorSetupProviderSet providers;

        protected MonitorSetupSequence(ChannelUnitMonitorSetupProviderSet providers)
        {
            if (providers == null)
                throw new ArgumentNullException("providers");
            this.providers = providers;
        }

        protected MonitorSetupSequence(ChannelUnitMonitorSetup[] setups, ChannelUnitMonitorSetupProviderSet providers)
            : this(providers)
        {
            ReplaceItems(setups);
        }

        protected MonitorSetupSequence(MonitorSetupSequence x)
            : base(x)
        {
            providers = x.providers;
        }

        public ChannelUnitMonitorSetup this[int index]
        {
            get { return (ChannelUnitMonitorSetup)GetItem(index); }
        }

        public void Add(ChannelUnitMonitorSetup setup)
        {
            AddItem(setup);
        }

        public ChannelUnitMonitorSetup Add(ISetupContext context, SmuDescriptor smu)
        {
            ChannelUnitMonitorSetup setup = providers.Create(context, smu);
            if (setup == null)
                throw new ArgumentException(string.Format("No monitor setup is provided for {0}.", smu), "smu");
            AddItem(setup);
            return setup;
        }

        public virtual ChannelUnitMonitorSetup[] SetupSequenceIO
        {
            get { return ItemsAs<ChannelUnitMonitorSetup>(); }
            set { ReplaceItems(value); }
        }
    }

    // ---------- port ----------

    // The connection settings of one channel unit.
    public abstract class ChannelUnitPortSetup : ICloneable
    {
        public abstract object Clone();
    }

    public abstract class ChannelUnitPortSetupProvider
    {
        protected internal abstract ChannelUnitPortSetup Create(ISetupContext context, SmuDescriptor smu);
    }

    public abstract class ChannelUnitPortSetupProviderSet
    {
        protected abstract ChannelUnitPortSetupProvider[] GetProviders();

        public ChannelUnitPortSetup Create(ISetupContext context, SmuDescriptor smu)
        {
            ChannelUnitPortSetupProvider[] providers = GetProviders();
            if (providers == null)
                return null;
            foreach (ChannelUnitPortSetupProvider provider in providers) {
                ChannelUnitPortSetup setup = provider == null ? null : provider.Create(context, smu);
                if (setup != null)
                    return setup;
            }
            return null;
        }
    }

    public abstract class PortSetupSequence : SetupSequence
    {
        private readonly ChannelUnitPortSetupProviderSet providers;

        protected PortSetupSequence(ChannelUnitPortSetupProviderSet providers)
        {
            if (providers == null)
                throw new ArgumentNullException("providers");
            this.providers = providers;
        }

        protected PortSetupSequence(ChannelUnitPortSetup[] setups, ChannelUnitPortSetupProviderSet providers)
            : this(providers)
        {
            ReplaceItems(setups);
        }

        protected PortSetupSequence(PortSetupSequence x)
            : base(x)
        {
            providers = x.providers;
        }

        public ChannelUnitPortSetup this[int index]
        {
            get { return (ChannelUnitPortSetup)GetItem(index); }
        }

        public void Add(ChannelUnitPortSetup setup)
        {
            AddItem(setup);
        }

        public ChannelUnitPortSetup Add(ISetupContext context, SmuDescriptor smu)
        {
            ChannelUnitPortSetup setup = providers.Create(context, smu);
            if (setup == null)
                throw new ArgumentException(string.Format("No port setup is provided for {0}.", smu), "smu");
            AddItem(setup);
            return setup;
        }

        public virtual ChannelUnitPortSetup[] SetupSequenceIO
        {
            get { return ItemsAs<ChannelUnitPortSetup>(); }
            set { ReplaceItems(value); }
        }
    }
}
