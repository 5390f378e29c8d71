using Microsoft.Practices.Prism.Events;
using Unity;

namespace BririTor.Common.MVPBase
{
    /// <summary>
    /// A module registers its types, then subscribes to its events. The container and the event
    /// aggregator are injected as properties when the module is resolved.
    /// </summary>
    public abstract class ModuleBase
    {
        [Dependency]
        public IUnityContainer UnityContainer { get; set; }

        [Dependency]
        public IEventAggregator EventAggregator { get; set; }

        public void Initialize()
        {
            RegisterTypes();
            SubscribeEvents();
        }

        protected abstract void RegisterTypes();

        protected abstract void SubscribeEvents();
    }
}
