using System.Windows;
using BririTor.Common.AppEvents;
using BririTor.LogicLayer;
using LNR;
using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace BririTor.Shell
{
    /// <summary>
    /// Creates the container, the Shell window and the channel management module, and hands on
    /// the module's requests that the Shell answers.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            LnrAssemblyResolver.Initialize();
            // The optional arguments: server address, user name, password and channel ID.
            Properties["CommandLineArgs"] = e.Args;

            IUnityContainer container = new UnityContainer();
            container.RegisterInstance<IEventAggregator>(new EventAggregator());
            container.RegisterInstance<IRegionManager>(new RegionManager());

            IEventAggregator eventAggregator = container.Resolve<IEventAggregator>();
            eventAggregator.GetEvent<ChangeLNVRServerEvent>().Subscribe(payload => eventAggregator.GetEvent<ConfirmChangingLNVRServerEvent>().Publish(true), true);
            eventAggregator.GetEvent<ReloadChannelListEvent>().Subscribe(payload => eventAggregator.GetEvent<ReadyToReloadChannelListEvent>().Publish(payload), true);
            eventAggregator.GetEvent<ChannelSelectedEvent>().Subscribe(channel => LNVRChannelManager.Instance.SetCurrentLNVRChannel(channel.ChannelID), true);

            ShellWindow shell = container.Resolve<ShellWindow>();
            container.Resolve<ChannelManagementModule.ChannelManagementModule>().Initialize();
            shell.Show();
            eventAggregator.GetEvent<InitializeChannelManagementModuleEvent>().Publish(null);
        }
    }
}
