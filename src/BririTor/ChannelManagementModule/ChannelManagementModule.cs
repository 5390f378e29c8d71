/*
 * Registers the channel management controller as one shared instance and starts it the first time
 * the module's initialize event is published.
 */
using BririTor.ChannelManagementModule.Controller;
using BririTor.ChannelManagementModule.Presenter;
using BririTor.ChannelManagementModule.View;
using BririTor.Common.AppEvents;
using BririTor.Common.MVPBase;
using Microsoft.Practices.Prism.Events;
using Unity;
using Unity.Lifetime;
using System.Windows.Controls;

namespace BririTor.ChannelManagementModule
{
    public class ChannelManagementModule : ModuleBase
    {

        protected override void RegisterTypes()
        {
            // ContainerControlledLifetimeManager makes every Resolve of the controller return the
            // same instance, including the one initialized in OnStartUp.
            UnityContainer.RegisterType<ChannelManagementController>(new ContainerControlledLifetimeManager());
           
        }

        protected override void SubscribeEvents()
        {
            // Passing true keeps a strong reference to the handler, so the subscription is not
            // dropped by garbage collection.
            EventAggregator.GetEvent<InitializeChannelManagementModuleEvent>().Subscribe(OnStartUp, true);
        }

        private void OnStartUp(object payLoad)
        {
            // Unsubscribing first makes the handler one-shot, so a second publish of the event
            // does not initialize the controller again.
            EventAggregator.GetEvent<InitializeChannelManagementModuleEvent>().Unsubscribe(OnStartUp);

            UnityContainer.Resolve<ChannelManagementController>().Initialize();
        }
    }
}
