/*
 * Orders object kind ids by the numeric ObjectKind that the provider's Content gives for each id.
 */
using Lanlavik.PV.Common.Map;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Spreading
{
    internal class ObjectKindIdComparer : Comparer<Guid>
    {
        private readonly ObjectBusinessKindDataProvider _obkprovider;

        public ObjectKindIdComparer(ObjectBusinessKindDataProvider obkprovider)
        {
            _obkprovider = obkprovider;
        }

        public override int Compare(Guid x, Guid y)
        {
            ObjectKind xo = this._obkprovider.Content[x].ObjectKind;
            ObjectKind yo = this._obkprovider.Content[y].ObjectKind;

            // The result is only -1, 0 or 1; for example, kinds 3 and 1 give 1, so x sorts after
            // y.
            return System.Math.Sign((Int32)xo - (Int32)yo);
        }
    }
}
