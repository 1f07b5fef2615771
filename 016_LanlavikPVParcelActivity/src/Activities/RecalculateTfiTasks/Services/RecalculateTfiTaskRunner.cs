/*
 * Runs one stored TFI recalculation task from start to finish. It loads the saved state, rebuilds
 * the domain task from it, and marks the task started for the given instance. It then runs the
 * recalculation with a filter built from the task payload and marks the task completed or failed.
 * The task is saved twice: once after the start attempt and once after processing, so the started
 * state is written before the recalculation runs. Load, rebuild, start and recalculation failures
 * come back as Result errors, and an exception from the recalculation service is logged and turned
 * into a failure error.
 */
using Lanlavik.PV.ParcelActivity.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfis.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfis.Domain;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Abstractions;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.States;
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.ValueObjects;
using Lanlavik.PV.Shared.ErrorHandler;

using Microsoft.Extensions.Logging;

namespace Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Services;

internal sealed class RecalculateTfiTaskRunner : IRecalculateTfiTaskRunner
{
	private readonly IParcelActivityUnitOfWork _unitOfWork;
	private readonly IRecalculateTfiTaskRepository _repository;
	private readonly IRecalculateTfiService _recalculateTfiService;
	private readonly ILogger<RecalculateTfiTaskRunner> _logger;

	public RecalculateTfiTaskRunner(
		IParcelActivityUnitOfWork unitOfWork,
		IRecalculateTfiTaskRepository repository,
		IRecalculateTfiService recalculateTfiService,
		ILogger<RecalculateTfiTaskRunner> logger)
	{
		_unitOfWork = unitOfWork;
		_repository = repository;
		_recalculateTfiService = recalculateTfiService;
		_logger = logger;
	}

	/// <summary>
	/// Stops at the first failing step and returns its errors. A load or rebuild failure returns
	/// before anything is saved. A start failure returns only after the task has been marked failed
	/// and saved.
	/// </summary>
	public async Task<Result> ExecuteAsync(
		Guid taskId,
		Guid instanceId,
		CancellationToken cancellationToken)
	{
		Result<RecalculateTfiTaskState> loadResult = await LoadTaskStateAsync(taskId, cancellationToken);

		if (loadResult.IsError)
		{
			return loadResult.Errors;
		}

		Result<RecalculateTfiTask> reconstructResult = RecalculateTfiTask.Reconstitute(loadResult.Value!);

		if (reconstructResult.IsError)
		{
			return reconstructResult.Errors;
		}

		RecalculateTfiTask task = reconstructResult.Value!;

		Result startResult = await StartTaskAsync(task, instanceId, cancellationToken);

		if (startResult.IsError)
		{
			return startResult.Errors;
		}

		return await ProcessAsync(task, cancellationToken);
	}

	private async Task<Result<RecalculateTfiTaskState>> LoadTaskStateAsync(
			Guid taskId, CancellationToken cancellationToken)
	{
		RecalculateTfiTaskState? state = await _repository.GetRecalculateTfiTaskByIdAsync(taskId, cancellationToken);
		if (state is null)
		{
			return Error.NotFound(
				code: "RECALCULATETFITASK_NOT_FOUND",
				description: "RecalculateTfiTask not found.");
		}

		return state;
	}

	/// <summary>
	/// Errors from the recalculation and from the Fail or Complete transition are gathered into one
	/// list, and the task is saved whatever the outcome. For example, a recalculation error
	/// followed by a rejected Fail returns a failure carrying both errors.
	/// </summary>
	private async Task<Result> ProcessAsync(RecalculateTfiTask task, CancellationToken cancellationToken)
	{
		List<Error> errors = [];
		RecalculateTfiTaskPayload payload = task.Payload;

		RecalculateTfiFilter recalculateTfiFilter = new(payload.HarvestYearId, payload.FarmId, payload.DomainId, payload.UserId);
		Result processResult = await RecalculateTfiDataAsync(recalculateTfiFilter, cancellationToken);

		if (processResult.IsError)
		{
			errors.AddRange(processResult.Errors);

			Result failResult = task.Fail();

			if (failResult.IsError)
			{
				errors.AddRange(failResult.Errors);
			}
		}
		else
		{
			Result completeResult = task.Complete();

			if (completeResult.IsError)
			{
				errors.AddRange(completeResult.Errors);
			}
		}

		await PersistAsync(task, cancellationToken);

		return errors.Count > 0
			? Result.Failure(errors)
			: Result.Success();
	}

	/// <summary>
	/// Each save stages the task through the repository and then calls SaveChangesAsync on the
	/// shared unit of work, so both saves in a run are separate calls.
	/// </summary>
	private async Task PersistAsync(RecalculateTfiTask task, CancellationToken cancellationToken)
	{
		await _repository.UpdateRecalculateTfiTaskAsync(task, cancellationToken);
		await _unitOfWork.SaveChangesAsync(cancellationToken);
	}

	private async Task<Result> StartTaskAsync(
		  RecalculateTfiTask task,
		  Guid instanceId,
		  CancellationToken cancellationToken)
	{
		// If Start is rejected, the task is moved to failed and saved anyway. The result of Fail
		// is ignored, so the caller sees only the Start errors.
		Result startResult = task.Start(instanceId);

		if (startResult.IsError)
		{
			task.Fail();
		}

		await PersistAsync(task, cancellationToken);

		return startResult;
	}

	private async Task<Result> RecalculateTfiDataAsync(
		RecalculateTfiFilter filter,
		CancellationToken cancellationToken)
	{
		// Catching the exception here lets ProcessAsync still call Fail and save the task when the
		// service throws, instead of the exception skipping those steps.
		try
		{
			return await _recalculateTfiService.RecalculateTfiDataAsync(filter, cancellationToken);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Exception occurred while recalculating TFI data. Filter: {@Filter}", filter);

			return Error.Failure(
				code: "RECALCULATETFIDATA_EXCEPTION",
				description: "An exception occurred while recalculating TFI data.");
		}
	}
}
