/*
 * Base class for presenters that make themselves their view's binding source and raise change
 * notifications named by a property lambda.
 */
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using BririTor.Common.MVPInterface;

namespace BririTor.Common.MVPBase
{
    /// <summary>
    /// A presenter is its view's DataContext and tells the view of changed properties.
    /// </summary>
    public abstract class PresenterBase : INotifyPropertyChanged
    {
        protected PresenterBase(IView view)
        {
            View = view;
            View.DataContext = this;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IView View { get; private set; }

        protected void OnPropertyChanged<T>(Expression<Func<T>> property)
        {
            // The handler is copied first, so a subscriber that leaves between the check and the
            // call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                // The lambda must be a plain member access such as () => Name; any other body
                // makes the cast throw.
                handler(this, new PropertyChangedEventArgs(((MemberExpression)property.Body).Member.Name));
            }
        }
    }
}
