#region

using System;
using Lanlavik.PV.Common;
using Lanlavik.Rights;

#endregion

namespace Lanlavik.PV.Core.Mobility
{
    /// <summary>
    /// Helper for rights
    /// </summary>
    public class RightHelper
    {
        private readonly FunctionManager _functionManager;

        /// <summary>
        /// Initializes a new instance of the <see cref="RightHelper"/> class.
        /// </summary>
        /// <param name="functionManager">The function manager.</param>
        public RightHelper(FunctionManager functionManager)
        {
            _functionManager = functionManager;
        }

        /// <summary>
        /// Determines whether [has right] [the specified right identifier].
        /// </summary>
        /// <param name="rightId">The right identifier.</param>
        /// <param name="rightType">Type of the right.</param>
        /// <returns>
        ///     <c>true</c> if [has right] [the specified right identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasRight(string rightId, RightType rightType)
        {
            // Default overload: the right must match rightType exactly, so a stronger right does
            // not pass.
            return HasRight(rightId, rightType, RelationalOperator.EqualTo);
        }

        /// <summary>
        /// Determines whether [has right] [the specified right identifier].
        /// </summary>
        /// <param name="rightId">The right identifier.</param>
        /// <param name="rightType">Type of the right.</param>
        /// <param name="relationalOperator">The relational operator.</param>
        /// <returns>
        ///     <c>true</c> if [has right] [the specified right identifier]; otherwise, <c>false</c>.
        /// </returns>
        public bool HasRight(string rightId, RightType rightType, RelationalOperator relationalOperator)
        {
            // Stays false when the right is unknown or the operator is neither EqualTo nor
            // GreaterThanOrEqual.
            var result = false;
            if (_functionManager.GetFunction(rightId) != null)
            {
                // GreaterThanOrEqual compares the enum's integer values, so it depends on
                // RightType being declared from weakest to strongest right.
                var currRight = _functionManager.GetFunction(rightId).RightType;
                if (relationalOperator == RelationalOperator.EqualTo)
                    result = currRight == rightType;
                else if (relationalOperator == RelationalOperator.GreaterThanOrEqual)
                    result = (int)currRight >= (int)rightType;
            }

            return result;
        }
    }
}
