using System.Windows;
using System.Windows.Controls;
using Lanlavik.Windows.Data;
using Lanlavik.Windows.Data.PropertyDescription;

namespace Lanlavik.PV.Core.Third.Farm.Specifications
{
    /// <summary>
    /// Interaction logic for AssociateFarmSpecificationForm.xaml
    /// </summary>
    public partial class AssociateFarmSpecificationForm
    {
        /// <summary>
        /// The related module of the <see cref="AssociateFarmSpecificationForm"/>
        /// </summary>
        public AssociateFarmSpecificationModule Module
        {
            // The cast assumes InternalModule holds an AssociateFarmSpecificationModule, which the
            // private setter used by the constructor ensures for this form.
            get { return (AssociateFarmSpecificationModule)InternalModule; }
            private set { InternalModule = value; }
        }

        /// <summary>
        /// Creates an AssociateFarmSpecificationForm instance
        /// </summary>
        public AssociateFarmSpecificationForm()
        {
            this.InitializeComponent();
            
            // The module is created and initialized before it becomes the DataContext, so bindings
            // see an initialized module from the first evaluation.
            Module = new AssociateFarmSpecificationModule();
            Module.OnInitialized();

            DataContext = Module;
        }
    }
}
