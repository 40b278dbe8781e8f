/*
 * Checks each action, then queues it for one background worker that runs items in arrival order
 * and completes each caller's task with an outcome. Executors are looked up by action type, and a
 * multi action runs its steps through the same lookup, handling delay steps inline.
 * ActionFailedException keeps its code in the outcome, while any other exception becomes INTERNAL.
 */
using System.Collections.Concurrent;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Threading.Channels;
using PritaVel.Agent.Core.Profiles;
using Microsoft.Extensions.Logging;

namespace PritaVel.Agent.Core.Actions;

/// <summary>
/// Validates, queues and runs actions sequentially. A bounded queue gives natural
/// backpressure: when full, enqueues fail fast with RATE_LIMITED instead of buffering
/// unbounded work. Executors are injected so platform code stays out of Core.
/// </summary>
public sealed class ActionEngine : IAsyncDisposable
{
    /// <summary>Pending-action cap; excess enqueues are rejected, not buffered.</summary>
    public const int QueueLimit = 50;

    private readonly Dictionary<string, IActionExecutor> _executors;
    private readonly ActionValidator _validator;
    private readonly ILogger<ActionEngine> _log;
    /// <summary>
    /// With FullMode Wait, TryWrite returns false rather than blocking once 50 items are pending,
    /// which ExecuteAsync turns into RATE_LIMITED.
    /// </summary>
    private readonly Channel<WorkItem> _queue = Channel.CreateBounded<WorkItem>(new BoundedChannelOptions(QueueLimit)
    {
        SingleReader = true,
        FullMode = BoundedChannelFullMode.Wait,
    });
    private readonly CancellationTokenSource _stop = new();
    private readonly Task _worker;

    /// <summary>Executors per action type; duplicates are a configuration error.</summary>
    public ActionEngine(IEnumerable<IActionExecutor> executors, ActionValidator validator,
        ILogger<ActionEngine> log)
    {
        // ToDictionary throws ArgumentException if two executors claim the same type string, so a
        // duplicate fails construction.
        _executors = executors
            .SelectMany(x => x.ActionTypes.Select(t => (Type: t, Exec: x)))
            .ToDictionary(p => p.Type, p => p.Exec, StringComparer.Ordinal);
        _validator = validator;
        _log = log;
        _worker = Task.Run(WorkLoopAsync);
    }

    /// <summary>Validates then runs one action (or a multi), awaiting its outcome.</summary>
    public Task<ActionOutcome> ExecuteAsync(ActionDefinition action, CancellationToken ct = default)
    {
        // These checks run on the caller's thread before queueing, so invalid and navigate actions
        // never take one of the 50 slots.
        var errors = _validator.Validate(action);
        if (errors.Count > 0)
            return Task.FromResult(ActionOutcome.Fail("VALIDATION_FAILED", string.Join("; ", errors)));
        // Navigate runs on the phone — refuse cleanly rather than falling through to ACTION_DISABLED.
        if (action.Type == "navigate")
            return Task.FromResult(ActionOutcome.Fail("VALIDATION_FAILED", "navigate actions run on the phone"));

        var item = new WorkItem(action, ct);
        if (!_queue.Writer.TryWrite(item))
            return Task.FromResult(ActionOutcome.Fail("RATE_LIMITED", "Too many button presses at once."));
        // While the item waits in the queue, cancelling ct does not complete this task; the token
        // is only checked once the worker picks the item up.
        return item.Done.Task;
    }

    private async Task WorkLoopAsync()
    {
        await foreach (var item in _queue.Reader.ReadAllAsync(_stop.Token).ConfigureAwait(false))
        {
            if (item.Ct.IsCancellationRequested)
            {
                item.Done.TrySetResult(ActionOutcome.Fail("ACTION_FAILED", "Cancelled."));
                continue;
            }
            var sw = Stopwatch.StartNew();
            ActionOutcome outcome;
            try
            {
                outcome = item.Action.Type == "multi"
                    ? await RunMultiAsync(item.Action, item.Ct).ConfigureAwait(false)
                    : await RunSingleAsync(item.Action, item.Ct).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                // Any exception other than ActionFailedException lands here, including the one a
                // cancelled delay inside a multi throws.
                _log.LogError(ex, "Action {Type} crashed", item.Action.Type);
                outcome = ActionOutcome.Fail("INTERNAL", "Something went wrong on the PC.");
            }
            _log.LogInformation("Action {Type} finished in {Ms} ms: {Result}",
                item.Action.Type, sw.ElapsedMilliseconds, outcome.Ok ? "ok" : outcome.Error?.Code);
            item.Done.TrySetResult(outcome);
        }
    }

    private async Task<ActionOutcome> RunSingleAsync(ActionDefinition a, CancellationToken ct)
    {
        if (!_executors.TryGetValue(a.Type, out var exec))
            return ActionOutcome.Fail("ACTION_DISABLED",
                $"'{a.Type}' actions are not available on this PC.");
        try
        {
            return await exec.ExecuteAsync(a, ct).ConfigureAwait(false);
        }
        catch (ActionFailedException ex)
        {
            return ActionOutcome.Fail(ex.Code, ex.Message);
        }
    }

    private async Task<ActionOutcome> RunMultiAsync(ActionDefinition multi, CancellationToken ct)
    {
        ActionOutcome? firstFailure = null;
        var steps = multi.Steps!;
        for (var i = 0; i < steps.Count; i++)
        {
            var step = steps[i];
            if (step.Type == "delay")
            {
                // A delay step never reaches an executor and never counts as a failure; cancelling
                // ct makes Task.Delay throw out of the loop.
                await Task.Delay(step.Ms!.Value, ct).ConfigureAwait(false);
                continue;
            }
            var result = await RunSingleAsync(step, ct).ConfigureAwait(false);
            if (!result.Ok)
            {
                // The step number is one-based and counts delay steps, so a failing third step
                // with message X reports "Step 3: X".
                var failure = result with { Error = result.Error! with { Message = $"Step {i + 1}: {result.Error!.Message}" } };
                // ContinueOnError left null counts as false, so the first failing step ends the
                // sequence.
                if (multi.ContinueOnError != true) return failure;
                // When continuing, later failures are dropped and only the first is returned after
                // all steps run.
                firstFailure ??= failure;
            }
        }
        return firstFailure ?? ActionOutcome.Success;
    }

    /// <summary>Completes the queue, stops the worker and waits for it to end.</summary>
    public async ValueTask DisposeAsync()
    {
        // Completing the writer makes further TryWrite calls fail, and cancelling stops
        // ReadAllAsync even if items are still queued; those are answered as cancelled below.
        _queue.Writer.TryComplete();
        await _stop.CancelAsync().ConfigureAwait(false);
        // The cancellation surfaces from the worker as OperationCanceledException, which is
        // expected here and ignored.
        try { await _worker.ConfigureAwait(false); } catch (OperationCanceledException) { }
        while (_queue.Reader.TryRead(out var item))
            item.Done.TrySetResult(ActionOutcome.Fail("ACTION_FAILED", "Cancelled."));
        _stop.Dispose();
    }

    private sealed record WorkItem(ActionDefinition Action, CancellationToken Ct)
    {
        /// <summary>
        /// Continuations of awaiting callers run asynchronously, so they cannot run inline on the
        /// worker and hold up the next item.
        /// </summary>
        public TaskCompletionSource<ActionOutcome> Done { get; } =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
    }
}
