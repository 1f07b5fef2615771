using System.ComponentModel;
using System.Windows;

namespace Lanlavik.PV.Core.Parcels
{
    /// <summary>
    /// What the diagnosis band of a screen shows (<see cref="DiagnosisControl"/>): the icon of its state, the category
    /// diagnosed, the message, and whether the band is shown.
    /// </summary>
    public class PlotDiagnosticSummary : INotifyPropertyChanged
    {
        /// <summary>Icon of a diagnosis holding alerts.</summary>
        public const string AlertIconResourceId = "IconeAlerte";

        /// <summary>Icon of a diagnosis holding no alert.</summary>
        public const string NoAlertIconResourceId = "IconeValide";

        private string _iconResourceId;
        private string _category;
        private string _message;
        private Visibility _visibility = Visibility.Collapsed;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Key of the icon resource of the diagnosis' state.</summary>
        public string IconResourceId
        {
            get { return _iconResourceId; }
            protected set { Set(ref _iconResourceId, value, nameof(IconResourceId)); }
        }

        /// <summary>What was diagnosed.</summary>
        public string Category
        {
            get { return _category; }
            protected set { Set(ref _category, value, nameof(Category)); }
        }

        /// <summary>What the diagnosis found; null when it found no alert.</summary>
        public string Message
        {
            get { return _message; }
            protected set { Set(ref _message, value, nameof(Message)); }
        }

        /// <summary>Whether the band is shown (collapsed until a diagnosis is shown, and once it is closed).</summary>
        public Visibility Visibility
        {
            get { return _visibility; }
            protected set { Set(ref _visibility, value, nameof(Visibility)); }
        }

        private void Set<T>(ref T field, T value, string propertyName)
        {
            if (Equals(field, value))
            {
                return;
            }
            field = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The diagnosis of a screen's entities (plots, islets, ferti plots, actions) as its band shows it: alerts found,
    /// none found, or closed.
    /// </summary>
    public class DiagnosisSummary : PlotDiagnosticSummary
    {
        /// <summary>Shows that the diagnosis of the category found alerts, with the message telling how many.</summary>
        public void ShowAlert(string category, string message)
        {
            IconResourceId = AlertIconResourceId;
            Category = category;
            Message = message;
            Visibility = Visibility.Visible;
        }

        /// <summary>Shows that the diagnosis of the category found no alert.</summary>
        public void ShowNoAlert(string category)
        {
            IconResourceId = NoAlertIconResourceId;
            Category = category;
            Message = null;
            Visibility = Visibility.Visible;
        }

        /// <summary>Closes the band.</summary>
        public void Hide()
        {
            Visibility = Visibility.Collapsed;
        }
    }

    /// <summary>
    /// What a screen holding a diagnosis gives its band to bind to: its summary and the command closing it.
    /// </summary>
    public interface DiagnosticViewModel
    {
        DiagnosisSummary DiagSummary { get; }

        Lanlavik.Windows.Input.ViewCommand CloseCurrentDiagnosisCommand { get; }
    }
}
