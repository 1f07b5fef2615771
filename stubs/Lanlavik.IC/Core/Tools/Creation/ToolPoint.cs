// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Creation.ToolPoint: places a point (a pin with an
// aspect and a label) where the user clicks, or where the code puts it; it may be dragged or placed again by a click
// where allowed. Cancel takes the point back.
using System;
using System.ComponentModel;
using Lanlavik.IC.Common;
using Lanlavik.IC.Core.Geometries;
using Lanlavik.IC.Core.Styles.Aspects;

namespace Lanlavik.IC.Core.Tools.Creation
{
    public class ToolPoint : Tool, INotifyPropertyChanged, IDisposable
    {
        private Point2d _position;
        private States _state = States.Creation;

        public enum States
        {
            /// <summary>No point placed yet.</summary>
            Creation,

            /// <summary>The point is placed.</summary>
            Placed,

            /// <summary>The point is held on the circle the distance helper fixed.</summary>
            FixedCircleForced
        }

        public ToolPoint(ToolManager toolManager)
        {
            ToolManager = toolManager;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Raised when the point is placed, moved or taken back.</summary>
        public event EventHandler Updated;

        protected ToolManager ToolManager { get; }

        public Keys CancelKey { get; set; }

        public Keys CancelAllKey { get; set; }

        public Keys ValidateKey { get; set; }

        public States State
        {
            get => _state;
            set
            {
                _state = value;
                OnPropertyChanged(nameof(State));
            }
        }

        /// <summary>Where the point is, in <see cref="PositionSrsId"/>.</summary>
        public Point2d Position
        {
            get => _position;
            set
            {
                _position = value;
                if (_state == States.Creation)
                    State = States.Placed;
                Updated?.Invoke(this, EventArgs.Empty);
                OnPropertyChanged(nameof(Position));
            }
        }

        /// <summary>The spatial reference system of <see cref="Position"/>.</summary>
        public string PositionSrsId { get; set; }

        public AspectOverSources AspectOverSource { get; set; }

        public Guid AspectId { get; set; }

        public Guid LabelStyleId { get; set; }

        public Label Label { get; set; }

        /// <summary>Whether the user may drag the point.</summary>
        public bool AllowDragMove { get; set; }

        /// <summary>Whether a click elsewhere places the point again.</summary>
        public bool AllowClickReposition { get; set; }

        public bool IsCancelPossible => _state != States.Creation;

        public bool IsValid => _state != States.Creation;

        /// <summary>The user's click at that map point.</summary>
        public void Click(Point2d position)
        {
            if (_state == States.Creation || AllowClickReposition)
                Position = position;
        }

        /// <summary>Raised when the point placed is validated, before it is taken back: the listeners take it from
        /// <see cref="Position"/>.</summary>
        public event EventHandler Validated;

        /// <summary>Validates the point placed (the user's validate key or the host's command): tells the listeners and starts
        /// a new placing. False when no point is placed.</summary>
        public bool Validate()
        {
            if (!IsValid)
                return false;
            Validated?.Invoke(this, EventArgs.Empty);
            CancelAll();
            return true;
        }

        /// <summary>Takes the point back.</summary>
        public void Cancel() => CancelAll();

        public void CancelAll()
        {
            if (_state == States.Creation)
                return;
            State = States.Creation;
            Updated?.Invoke(this, EventArgs.Empty);
        }

        public void Dispose()
        {
        }

        protected void OnPropertyChanged(string propertyName) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }
}
