// Stand-in for System.Windows.Interactivity (no package registry serves it): behaviours and event
// triggers attached to elements in XAML. The collections are Freezables, so the bindings of an
// InvokeCommandAction see the DataContext of the element they are attached to.
using System;
using System.Collections.Specialized;
using System.Reflection;
using System.Windows.Input;
using System.Windows.Markup;

namespace System.Windows.Interactivity
{
    /// <summary>
    /// The stub's Attach just sets the element, so attaching a second time replaces it without
    /// complaint.
    /// </summary>
    public interface IAttachedObject
    {
        void Attach(DependencyObject associatedObject);

        void Detach();
    }

    public static class Interaction
    {
        private static readonly DependencyProperty TriggersProperty =
            DependencyProperty.RegisterAttached("ShadowTriggers", typeof(AttachableCollection<EventTrigger>), typeof(Interaction));

        private static readonly DependencyProperty BehaviorsProperty =
            DependencyProperty.RegisterAttached("ShadowBehaviors", typeof(AttachableCollection<Behavior>), typeof(Interaction));

        public static AttachableCollection<EventTrigger> GetTriggers(DependencyObject obj)
        {
            return GetCollection<EventTrigger>(obj, TriggersProperty);
        }

        public static AttachableCollection<Behavior> GetBehaviors(DependencyObject obj)
        {
            return GetCollection<Behavior>(obj, BehaviorsProperty);
        }

        private static AttachableCollection<T> GetCollection<T>(DependencyObject obj, DependencyProperty property) where T : DependencyObject, IAttachedObject
        {
            var collection = (AttachableCollection<T>)obj.GetValue(property);
            if (collection == null)
            {
                collection = new AttachableCollection<T>(obj);
                obj.SetValue(property, collection);
            }
            return collection;
        }
    }

    /// <summary>Attaches each item added to the element that holds the collection.</summary>
    public class AttachableCollection<T> : FreezableCollection<T> where T : DependencyObject, IAttachedObject
    {
        private readonly DependencyObject _associatedObject;

        public AttachableCollection()
        {
        }

        internal AttachableCollection(DependencyObject associatedObject)
        {
            _associatedObject = associatedObject;
            ((INotifyCollectionChanged)this).CollectionChanged += OnCollectionChanged;
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            foreach (T item in e.OldItems ?? new T[0])
            {
                item.Detach();
            }
            foreach (T item in e.NewItems ?? new T[0])
            {
                item.Attach(_associatedObject);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new AttachableCollection<T>();
        }
    }

    public abstract class Behavior : Freezable, IAttachedObject
    {
        public abstract void Attach(DependencyObject associatedObject);

        public abstract void Detach();
    }

    public abstract class Behavior<T> : Behavior where T : DependencyObject
    {
        protected T AssociatedObject { get; private set; }

        public override void Attach(DependencyObject associatedObject)
        {
            // A plain cast, so an element of the wrong type fails with InvalidCastException, and a
            // second Attach simply replaces the element; the library's Behavior<T> checks both
            // cases and throws InvalidOperationException.
            AssociatedObject = (T)associatedObject;
            OnAttached();
        }

        public override void Detach()
        {
            OnDetaching();
            AssociatedObject = null;
        }

        protected virtual void OnAttached()
        {
        }

        protected virtual void OnDetaching()
        {
        }

        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    /// <summary>Invokes its actions when the element raises the event named by EventName.</summary>
    [ContentProperty("Actions")]
    public class EventTrigger : Freezable, IAttachedObject
    {
        /// <summary>
        /// Holds only InvokeCommandAction items, while the library's EventTrigger takes any
        /// TriggerAction in its Actions.
        /// </summary>
        private static readonly DependencyProperty ActionsProperty =
            DependencyProperty.Register("Actions", typeof(FreezableCollection<InvokeCommandAction>), typeof(EventTrigger));

        private static readonly MethodInfo _onEvent = typeof(EventTrigger).GetMethod("OnEvent", BindingFlags.NonPublic | BindingFlags.Instance);
        private object _source;
        private EventInfo _event;
        private Delegate _handler;

        public EventTrigger()
        {
            SetValue(ActionsProperty, new FreezableCollection<InvokeCommandAction>());
        }

        /// <summary>
        /// A plain property here, so it can't be bound and defaults to null; in
        /// System.Windows.Interactivity EventName is a dependency property whose default is Loaded.
        /// </summary>
        public string EventName { get; set; }

        public FreezableCollection<InvokeCommandAction> Actions
        {
            get { return (FreezableCollection<InvokeCommandAction>)GetValue(ActionsProperty); }
        }

        public void Attach(DependencyObject associatedObject)
        {
            _source = associatedObject;
            _event = associatedObject.GetType().GetEvent(EventName);
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, _onEvent);
            _event.AddEventHandler(_source, _handler);
        }

        public void Detach()
        {
            _event?.RemoveEventHandler(_source, _handler);
            _event = null;
        }

        private void OnEvent(object sender, EventArgs e)
        {
            foreach (InvokeCommandAction action in Actions)
            {
                action.Invoke();
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new EventTrigger();
        }
    }

    public class InvokeCommandAction : Freezable
    {
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(InvokeCommandAction));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.Register("CommandParameter", typeof(object), typeof(InvokeCommandAction));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        internal void Invoke()
        {
            ICommand command = Command;
            if (command != null && command.CanExecute(CommandParameter))
            {
                command.Execute(CommandParameter);
            }
        }

        protected override Freezable CreateInstanceCore()
        {
            return new InvokeCommandAction();
        }
    }
}
