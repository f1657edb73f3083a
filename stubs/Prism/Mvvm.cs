// StockRF replacement of Prism (Core, Forms): BindableBase, DelegateCommand and EventToCommandBehavior.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace Prism.Mvvm
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value)) return false;
            storage = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            return true;
        }
    }
}

namespace Prism.Commands
{
    public abstract class DelegateCommandBase : ICommand
    {
        protected Func<object, bool> _canExecute = _ => true;

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => _canExecute(parameter);

        public abstract void Execute(object parameter);

        // Re-evaluates CanExecute whenever the owner of the property in () => Owner.Property raises PropertyChanged for it.
        protected void Observe(LambdaExpression propertyExpression)
        {
            // Only the direct owner is watched here, evaluated once, so replacing it later goes
            // unseen; Prism's property observer also follows each object along a chain such as ()
            // => A.B.C.
            var member = (MemberExpression)propertyExpression.Body;
            var owner = (INotifyPropertyChanged)Expression.Lambda(member.Expression).Compile().DynamicInvoke();
            owner.PropertyChanged += (s, e) =>
            {
                // Raised on whatever thread raised PropertyChanged; Prism posts CanExecuteChanged
                // to the SynchronizationContext captured when the command was made.
                if (e.PropertyName == member.Member.Name) CanExecuteChanged?.Invoke(this, EventArgs.Empty);
            };
        }

        // Each call adds a condition: the command can execute when all of them hold.
        protected void AddCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            var condition = canExecuteExpression.Compile();
            var previous = _canExecute;
            // Conditions are ANDed with any earlier one here; Prism's ObservesCanExecute replaces
            // the command's condition with the new one.
            _canExecute = parameter => previous(parameter) && condition();
            Observe(canExecuteExpression);
        }
    }

    public class DelegateCommand : DelegateCommandBase
    {
        readonly Action _execute;

        public DelegateCommand(Action executeMethod) => _execute = executeMethod;

        public DelegateCommand(Action executeMethod, Func<bool> canExecuteMethod) : this(executeMethod) => _canExecute = _ => canExecuteMethod();

        public override void Execute(object parameter) => _execute();

        public DelegateCommand ObservesProperty<T>(Expression<Func<T>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }

        public DelegateCommand ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            AddCanExecute(canExecuteExpression);
            return this;
        }
    }

    public class DelegateCommand<T> : DelegateCommandBase
    {
        readonly Action<T> _execute;

        public DelegateCommand(Action<T> executeMethod) => _execute = executeMethod;

        public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod) : this(executeMethod) => _canExecute = parameter => canExecuteMethod((T)parameter);

        public override void Execute(object parameter) => _execute((T)parameter);

        public DelegateCommand<T> ObservesProperty<TProperty>(Expression<Func<TProperty>> propertyExpression)
        {
            Observe(propertyExpression);
            return this;
        }

        public DelegateCommand<T> ObservesCanExecute(Expression<Func<bool>> canExecuteExpression)
        {
            AddCanExecute(canExecuteExpression);
            return this;
        }
    }
}

namespace Prism.Behaviors
{
    // Runs Command(CommandParameter) when the named event of the element fires; binds against the element's BindingContext.
    public class EventToCommandBehavior : Behavior<VisualElement>
    {
        public static readonly BindableProperty EventNameProperty =
            BindableProperty.Create(nameof(EventName), typeof(string), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(EventToCommandBehavior));
        public static readonly BindableProperty CommandParameterProperty =
            BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(EventToCommandBehavior));

        public string EventName { get => (string)GetValue(EventNameProperty); set => SetValue(EventNameProperty, value); }
        public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }
        public object CommandParameter { get => GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

        EventInfo _event;
        Delegate _handler;

        protected override void OnAttachedTo(VisualElement bindable)
        {
            base.OnAttachedTo(bindable);
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += OnBindingContextChanged;
            _event = bindable.GetType().GetRuntimeEvent(EventName);
            // An EventName the element lacks leaves _event null and fails here with a
            // NullReferenceException; Prism throws an ArgumentException naming the event.
            _handler = Delegate.CreateDelegate(_event.EventHandlerType, this, typeof(EventToCommandBehavior).GetTypeInfo().GetDeclaredMethod(nameof(OnEvent)));
            _event.AddEventHandler(bindable, _handler);
        }

        protected override void OnDetachingFrom(VisualElement bindable)
        {
            _event.RemoveEventHandler(bindable, _handler);
            bindable.BindingContextChanged -= OnBindingContextChanged;
            base.OnDetachingFrom(bindable);
        }

        void OnBindingContextChanged(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

        void OnEvent(object sender, EventArgs e)
        {
            if (Command?.CanExecute(CommandParameter) == true) Command.Execute(CommandParameter);
        }
    }
}
