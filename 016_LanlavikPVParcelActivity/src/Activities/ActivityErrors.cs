/*
 * Factory methods for the activity errors, each building a new Error with a fixed code and
 * message. NotFound puts the requested activity id into its message, and the other two take no
 * input.
 */
using System;
using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities
{
    public static class ActivityErrors
    {
        public static Error EmptyId() => Error.Validation("ACTIVITY_ID_EMPTY", "The identifier cannot be empty.");
        public static Error NotFound(Guid activityId) => Error.NotFound("ACTIVITY_NOT_EXISTING", $"The specified resource {activityId} does not exist.");
        public static Error NoFarmAuthorized() => Error.Forbidden("ACTIVITY_FIELD_FORBIDDEN", "The account you are accessing does not have sufficient permissions to perform this operation.");
    }
}
