/*
 * Holds one channel that links the publisher, which writes, to the background worker, which reads,
 * with its size taken from configuration.
 */
using Lanlavik.PV.ParcelActivity.Activities.RecalculateTfiTasks.Domain.Events;
using Microsoft.Extensions.Configuration;
using System.Threading.Channels;

namespace Lanlavik.PV.ParcelActivity.RecalculateTfiTasks;

internal sealed class RecalculateTfiTaskCreatedQueue
{
    private readonly Channel<RecalculateTfiTaskCreatedEvent> _channel;

    public RecalculateTfiTaskCreatedQueue(IConfiguration configuration)
    {
        // A missing setting gives 100, and values are clamped to 0..1000: 5000 becomes 1000, and
        // -3 becomes 0, which selects the unbounded channel below.
        int capacity = Math.Clamp(configuration.GetValue<int?>("RecalculateTfiTaskCreatedQueue:Capacity") ?? 100, 0, 1000);

        if (capacity == 0)
        {
            _channel = Channel.CreateUnbounded<RecalculateTfiTaskCreatedEvent>();
        }
        else
        {
            _channel = Channel.CreateBounded<RecalculateTfiTaskCreatedEvent>(capacity);
        }
    }

    public ChannelWriter<RecalculateTfiTaskCreatedEvent> Writer => _channel.Writer;
    public ChannelReader<RecalculateTfiTaskCreatedEvent> Reader => _channel.Reader;
}
