using System;

namespace Lanlavik.PV.Common.Action
{
    /// <summary>A document (file) attached to an action: its file name and size in bytes.</summary>
    public class ActionDocument
    {
        public ActionDocument()
        {
        }

        /// <summary>A document taken from a file of the machine for an action: the file's path, name, date and size.</summary>
        public ActionDocument(Guid actionId, string path, string name, DateTime utcDate, long size)
        {
            ActionId = actionId;
            Path = path;
            Name = name;
            UtcDate = utcDate;
            Size = size;
        }

        public Guid Id { get; set; }

        public Guid ActionId { get; set; }

        /// <summary>File name, with its extension.</summary>
        public string Name { get; set; }

        /// <summary>Size of the file in bytes.</summary>
        public long Size { get; set; }

        /// <summary>Id of the document on the platform it comes from.</summary>
        public string PlateformId { get; set; }

        public DateTime UtcDate { get; set; }

        /// <summary>Path of the file on the machine the document is taken from, until it is sent to the platform (not stored).</summary>
        public string Path { get; set; }

        /// <summary>A copy of the document (its values; the copy is given its own id and action by the caller).</summary>
        public ActionDocument Clone()
        {
            return (ActionDocument)MemberwiseClone();
        }
    }
}
