// Stand-in for the creation tools of the maker's map engine (Lanlavik.IC.Core.Tools.Creation): the common part of the
// tools drawing a shape by its measures. The user places the shape (Place, from the map control's click), the tool then
// waits for it to be modified and validated; Cancel takes the placing back, CancelAll drops the shape.
using System;
using System.ComponentModel;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Tools.Modification;

namespace Lanlavik.IC.Core.Tools.Creation
{
    public abstract class ToolShapeCreation<TModification> : Tool, INotifyPropertyChanged, IDisposable
        where TModification : ToolModificationShape
    {
        private int _historySuspended;

        protected ToolShapeCreation(ToolManager toolManager, TModification modification)
        {
            ToolManager = toolManager;
            Modification = modification;
            Modification.PropertyChanged += (sender, e) => OnPropertyChanged(e.PropertyName);
            Modification.GeometryUpdated += (sender, e) => OnPropertyChanged("Area");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected ToolManager ToolManager { get; }

        /// <summary>The shape drawn, edited through its measures.</summary>
        protected TModification Modification { get; }

        public Keys CancelKey { get; set; }

        public Keys CancelAllKey { get; set; }

        public Keys ValidateKey { get; set; }

        /// <summary>Whether a double click validates the shape.</summary>
        public bool ValidateDblClick { get; set; } = true;

        /// <summary>A check of the caller's the shape must pass besides being placed.</summary>
        public Func<ToolModificationGeometry, bool> IsValidAdditionalCheck { get; set; }

        /// <summary>Whether a shape has been placed (Cancel takes it back).</summary>
        public bool IsCancelPossible => Modification.IsPlaced;

        /// <summary>Whether the placed shape may be validated.</summary>
        public bool IsValid => Modification.IsPlaced && (IsValidAdditionalCheck == null || IsValidAdditionalCheck(Modification));

        /// <summary>The surface of the shape.</summary>
        public double Area => Modification.Area;

        /// <summary>Whether changes are kept for undoing (none while suspended).</summary>
        public bool IsHistorySuspended => _historySuspended > 0;

        public void SuspendHistory() => _historySuspended++;

        public void ResumeHistory() => _historySuspended = Math.Max(0, _historySuspended - 1);

        /// <summary>Places the shape centred on that map point (the map control's click).</summary>
        public void Place(double x, double y)
        {
            Modification.Place(x, y);
            OnPlaced();
            OnPropertyChanged(nameof(IsCancelPossible));
        }

        /// <summary>Takes the placing back.</summary>
        public virtual void Cancel()
        {
            CancelAll();
        }

        /// <summary>Drops the shape drawn.</summary>
        public void CancelAll()
        {
            if (!Modification.IsPlaced)
                return;
            Modification.Unplace();
            OnCancelled();
            OnPropertyChanged(nameof(IsCancelPossible));
        }

        /// <summary>The shape as drawn (the tool's own instance).</summary>
        public GeometryBase GetCurrentRef() => Modification.GetCurrentRef();

        public virtual void Dispose()
        {
        }

        protected abstract void OnPlaced();

        protected abstract void OnCancelled();

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
