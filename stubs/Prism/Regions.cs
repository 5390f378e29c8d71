// Stand-in for Prism 4's region manager (Microsoft.Practices.Prism.Regions), which no package
// registry here serves: named regions, made on first use, each holding the views added to it,
// which the Shell window shows.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }
    }

    public interface IRegion
    {
        ObservableCollection<object> Views { get; }

        void Add(object view);
    }

    public class RegionManager : IRegionManager, IRegionCollection
    {
        private readonly Dictionary<string, IRegion> regions = new Dictionary<string, IRegion>();

        public IRegionCollection Regions
        {
            get { return this; }
        }

        public IRegion this[string regionName]
        {
            get
            {
                IRegion region;
                if (!regions.TryGetValue(regionName, out region))
                {
                    region = new Region();
                    regions.Add(regionName, region);
                }
                return region;
            }
        }
    }

    public class Region : IRegion
    {
        private readonly ObservableCollection<object> views = new ObservableCollection<object>();

        public ObservableCollection<object> Views
        {
            get { return views; }
        }

        public void Add(object view)
        {
            views.Add(view);
        }
    }
}
