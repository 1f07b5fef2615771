// Stand-in for the maker's framework class Lanlavik.Data.OwnedEditableObjectBase and its interface IOwnedEditableObjectBase:
// an object edited in a transaction of its own (the views, the modules' lists), with where its edit stands and whether it
// may only be read. Held by the Lanlavik.Windows stand-in as the views' base (UpdatableObjectBase) is.
using Lanlavik.Windows.Data;

namespace Lanlavik.Data
{
    /// <summary>An object edited in a transaction of its own, with where its edit stands.</summary>
    public interface IOwnedEditableObjectBase : IEditableObject
    {
        /// <summary>Where the edit stands: a new object under its first edit, an existing one under edit, or none.</summary>
        EditState EditState { get; }

        /// <summary>Whether the object may only be read.</summary>
        bool IsReadOnly { get; }
    }

    public abstract class OwnedEditableObjectBase : UpdatableObjectBase, IOwnedEditableObjectBase
    {
        /// <summary>Opens an edit.</summary>
        public abstract void BeginEdit();

        /// <summary>Checks the edit and, when valid, commits it. Returns the violations found.</summary>
        public abstract BusinessResult EndEdit();

        /// <summary>Drops the changes of the open edit.</summary>
        public abstract void CancelEdit();

        /// <summary>Checks the object under edit, keeping the violations for display; true when it holds no error.</summary>
        public bool Validate(System.Globalization.CultureInfo cultureInfo) => ValidateInternal(cultureInfo);

        /// <summary>Checks the object under edit in the current culture.</summary>
        public bool Validate() => Validate(System.Globalization.CultureInfo.CurrentCulture);

        /// <summary>The check of Validate; an object with no checks of its own holds no error.</summary>
        protected virtual bool ValidateInternal(System.Globalization.CultureInfo cultureInfo) => true;

        /// <summary>Whether the object may only be read (its inputs are then locked).</summary>
        public bool IsReadOnly { get; set; }

        /// <summary>Where the edit stands: a new object under its first edit, an existing one under edit, or none.</summary>
        [DependOn(nameof(IsEditing))]
        public EditState EditState
        {
            get
            {
                if (IsAdding)
                    return EditState.Adding;
                if (IsModifying)
                    return EditState.Edit;
                return EditState.None;
            }
        }
    }
}
