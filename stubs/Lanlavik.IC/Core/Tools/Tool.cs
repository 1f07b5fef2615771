// Stand-in for the maker's framework class Lanlavik.IC.Core.Tools.Tool: a tool of the map engine that the user turns on
// and off, and that tells which geometries of a sheet it created or modified.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lanlavik.IC.Core.Tools
{
    public abstract class Tool
    {
        private bool _active;

        /// <summary>Whether the tool takes the user's actions on the map.</summary>
        public bool Active
        {
            get => _active;
            set
            {
                if (_active == value)
                    return;
                _active = value;
                ActiveChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Raised when the tool is switched on or off.</summary>
        internal event EventHandler ActiveChanged;

        /// <summary>Raised when the tool has created geometries.</summary>
        public event EventHandler<IdsEventArgs> Created;

        /// <summary>Raised when the tool has modified geometries.</summary>
        public event EventHandler<IdsEventArgs> Modified;

        protected void OnCreated(Guid idSheet, IEnumerable<Guid> ids) => Created?.Invoke(this, new IdsEventArgs(idSheet, ids));

        protected void OnModified(Guid idSheet, IEnumerable<Guid> ids) => Modified?.Invoke(this, new IdsEventArgs(idSheet, ids));
    }

    /// <summary>The tool an event of the tool manager is about.</summary>
    public class ToolEventArgs : EventArgs
    {
        public ToolEventArgs(Tool tool)
        {
            Tool = tool;
        }

        public Tool Tool { get; }
    }

    /// <summary>The geometries of a sheet a tool acted on.</summary>
    public class IdsEventArgs : EventArgs
    {
        public IdsEventArgs(Guid idSheet, IEnumerable<Guid> ids)
        {
            IdSheet = idSheet;
            Ids = ids.ToList();
        }

        public Guid IdSheet { get; }

        public IReadOnlyList<Guid> Ids { get; }
    }
}
