// Stand-in for the maker's framework classes Lanlavik.Windows.Data.DynamicCellBase and DynamicCellBase<T>: a cell of a
// dynamic grid (rows and columns made at run time) standing for a value of a reference object, read and written through
// the cell's GetValue/SetValue, with the title of its column and the kind of data it is edited as.
using System;
using System.ComponentModel;

namespace Lanlavik.Windows.Data
{
    /// <summary>A cell of a dynamic grid, whatever its reference object.</summary>
    public abstract class DynamicCellBase : INotifyPropertyChanged
    {
        protected DynamicCellBase(DynamicDataType dataType)
        {
            DataType = dataType;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The title of the cell's column.</summary>
        public string Title { get; set; }

        /// <summary>The kind of data the cell is edited as.</summary>
        public DynamicDataType DataType { get; }

        /// <summary>The value the cell shows; setting it writes it to the reference object.</summary>
        public object Value
        {
            get { return GetValue(); }
            set
            {
                SetValue(value);
                RaiseValueChanged();
            }
        }

        /// <summary>The name of the reference object's property the cell stands for.</summary>
        public string ValuePropertyName
        {
            get { return GetValuePropertyName(); }
        }

        protected abstract string GetValuePropertyName();

        protected abstract object GetValue();

        protected abstract void SetValue(object value);

        protected void RaiseValueChanged()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
        }
    }

    /// <summary>A cell of a dynamic grid on a reference object of type <typeparamref name="T"/>; the cell's value
    /// follows the changes of the reference's property it stands for.</summary>
    public abstract class DynamicCellBase<T> : DynamicCellBase where T : class
    {
        protected DynamicCellBase(T reference, DynamicDataType dataType)
            : base(dataType)
        {
            ReferenceObject = reference ?? throw new ArgumentNullException(nameof(reference));
            if (reference is INotifyPropertyChanged notifier)
            {
                notifier.PropertyChanged += Reference_PropertyChanged;
            }
        }

        /// <summary>The object whose value the cell shows.</summary>
        public T ReferenceObject { get; }

        private void Reference_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == GetValuePropertyName())
            {
                RaiseValueChanged();
            }
        }
    }
}
