/*
 * Links an action identifier to a short source code, stored in PV.ActionSource.
 */
using Lanlavik.PV.Common;
using System.Xml.Serialization;

namespace Lanlavik.PV.Core.Action.Source
{
    public sealed class ActionSource
    {
        #region public data

        public Guid ActionId { get; set; }

        public short SourceId { get; set; }

        #endregion
    }
}
