/*
 * Rejects a status query whose TaskId is empty with a fixed validation error, and the class-level
 * Stop mode halts after the first failing rule.
 */
using FluentValidation;

using Lanlavik.PV.Shared.ErrorHandler;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.GetStatus;

internal sealed class GetRecalculateTfiTaskStatusQueryValidator : AbstractValidator<GetRecalculateTfiTaskStatusQuery>
{
	public GetRecalculateTfiTaskStatusQueryValidator()
	{
		ClassLevelCascadeMode = CascadeMode.Stop;

		RuleFor(x => x.TaskId)
			.NotEmpty()
			.WithResultError(Error.Validation("RECALCULATE_TASK_ID_EMPTY", "TaskId cannot be empty."));
	}
}
