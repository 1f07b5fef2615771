// Stand-in for the maker's framework class Lanlavik.Windows.Data.PropertyDescription.UpdatablePropertyBase: a settable
// property of a view. Setting it raises Changing (where handlers may cancel the value or report violations), stores the
// value, raises Changed and announces the change on the view; its format settings are read by the input controls.
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.Windows.Controls;
using Lanlavik.Windows.Data.Internal;

namespace Lanlavik.Windows.Data.PropertyDescription
{
    public abstract class UpdatablePropertyBase<TEntity, TView, TValue> : InputPropertyDescriptor<TEntity, TView, TValue>, IInputPropertyDescriptor<TValue> where TEntity : class
    {
        protected UpdatablePropertyBase(string name) : base(name)
        {
            ChangeNotificationOnSameValueIsSupported = false;
        }

        public event EventHandler<UpdatablePropertyChangingEventArgs<TEntity, TView, TValue>> Changing;

        public event EventHandler<UpdatablePropertyChangedEventArgs<TEntity, TView, TValue>> Changed;

        /// <summary>Raised when the input control bound to the property becomes visible and wants its value loaded.</summary>
        public event EventHandler<LoadingOnVisibleEventArgs<TView>> LoadingValueOnVisible;

        public int? MaxLength { get; set; }

        public decimal? MinValue { get; set; }

        public decimal? MaxValue { get; set; }

        public bool IsNullable { get; set; } = true;

        public string FilterChar { get; set; }

        public FilterCharMode FilterCharMode { get; set; }

        public string FormatText { get; set; }

        public string InputFormatText { get; set; }

        public bool FixedInteger { get; set; }

        public bool FixedDecimal { get; set; }

        /// <summary>When true, setting the value it already has raises Changing and Changed again.</summary>
        public bool ChangeNotificationOnSameValueIsSupported { get; set; }

        protected abstract TValue Read(IView view);

        protected abstract void Write(IView view, TValue value);

        public TValue GetValue(IView view) => Read(view);

        public override object GetValue(object view) => Read((IView)view);

        public void SetValue(IView view, TValue value, PropertyChangeTrigger trigger)
        {
            TValue current = Read(view);
            if (!ChangeNotificationOnSameValueIsSupported && EqualityComparer<TValue>.Default.Equals(current, value))
                return;

            var changing = new UpdatablePropertyChangingEventArgs<TEntity, TView, TValue>(this, (TView)view, current, value, trigger);
            Changing?.Invoke(view, changing);
            if (changing.Handled)
                return;
            if (changing.CancelValue || !changing.BusinessResult.IsSuccess)
            {
                if (view is ViewBase<TEntity> rejecting)
                    rejecting.SetPropertyViolations(Name, changing.BusinessResult);
                view.RaisePropertyChanged(Name);
                return;
            }
            if (view is ViewBase<TEntity> accepting)
                accepting.SetPropertyViolations(Name, changing.BusinessResult);

            Write(view, changing.ProposedValue);
            Changed?.Invoke(view, new UpdatablePropertyChangedEventArgs<TEntity, TView, TValue>(this, (TView)view, current, changing.ProposedValue, trigger));
            view.RaisePropertyChanged(Name);
        }

        /// <summary>Removes the violations the view holds for this property.</summary>
        public void ClearViolations(TView view)
        {
            if (view is ViewBase<TEntity> v)
                v.SetPropertyViolations(Name, null);
        }

        internal bool RaiseLoadingValueOnVisible(TView view)
        {
            var e = new LoadingOnVisibleEventArgs<TView>(view);
            LoadingValueOnVisible?.Invoke(view, e);
            return e.Handled;
        }
    }
}
