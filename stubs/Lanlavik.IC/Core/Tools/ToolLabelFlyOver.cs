// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.ToolLabelFlyOver: follows the label the cursor is over,
// among the labels drawn in the styles it is told to watch (a tool tip shows what that label stands for).
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Lanlavik.IC.Core.Tools
{
    public class ToolLabelFlyOver : Tool, INotifyPropertyChanged, IDisposable
    {
        private readonly ToolManager _toolManager;
        private GeometryRef _flyOverRef;

        public ToolLabelFlyOver(ToolManager toolManager)
        {
            _toolManager = toolManager;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The label styles whose labels the tool follows.</summary>
        public HashSet<Guid> SelectableLabelStyles { get; } = new HashSet<Guid>();

        /// <summary>The geometry whose label the cursor is over; null when it is over none the tool follows.</summary>
        public GeometryRef FlyOverRef
        {
            get => _flyOverRef;
            private set
            {
                if (ReferenceEquals(_flyOverRef, value))
                    return;
                _flyOverRef = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(FlyOverRef)));
            }
        }

        /// <summary>The cursor is over the label of that geometry (null: over no label): followed while the tool is active
        /// and the label is drawn in one of the styles it watches.</summary>
        public void FlyOver(GeometryRef geometry)
        {
            FlyOverRef = Active && geometry != null && SelectableLabelStyles.Contains(geometry.IdLabelStyle) ? geometry : null;
        }

        public void Dispose()
        {
            Active = false;
            _flyOverRef = null;
            PropertyChanged = null;
        }
    }
}
