/*
 * Minimal contracts: a controller starts with Initialize, and a view only accepts a DataContext.
 */
namespace BririTor.Common.MVPInterface
{
    public interface IController
    {
        void Initialize();
    }

    public interface IView
    {
        object DataContext { set; }
    }
}
