using Runner.Logging;

namespace Runner.Core.Models.Messages.MessagesManagement;

/// <summary>
/// The registered message receivers, and the delivery of messages to them. Adding and removing
/// take effect at once; a message goes to the receivers picked when it is sent, even if they are
/// removed while it is on its way.
/// </summary>
public class MessagesSender
{
    private readonly object _lock = new();
    private readonly List<IMessageReceiver> _receivers = new();

    /// <summary>A copy of the registered receivers, in the order they were added.</summary>
    public IReadOnlyList<IMessageReceiver> Receivers
    {
        get
        {
            lock (_lock)
            {
                return _receivers.ToList();
            }
        }
    }

    /// <summary>Registers the receivers; one equal to a registered receiver is not added twice.</summary>
    public Task AddNewRecievers(IReadOnlyList<IMessageReceiver> receivers)
    {
        ArgumentNullException.ThrowIfNull(receivers);

        lock (_lock)
        {
            foreach (IMessageReceiver receiver in receivers)
            {
                if (receiver is not null && !_receivers.Contains(receiver))
                {
                    _receivers.Add(receiver);
                }
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>Removes the registered receivers equal to the given ones.</summary>
    public Task RemoveReceivers(IEnumerable<IMessageReceiver> receivers)
    {
        ArgumentNullException.ThrowIfNull(receivers);

        lock (_lock)
        {
            foreach (IMessageReceiver receiver in receivers)
            {
                _receivers.RemoveAll(x => x.Equals(receiver));
            }
        }

        return Task.CompletedTask;
    }

    /// <summary>Replaces all receivers of one kind with the given ones.</summary>
    public void ReplaceReceivers(MessageReceiverContactType contactType, IEnumerable<IMessageReceiver> receivers)
    {
        ArgumentNullException.ThrowIfNull(receivers);

        lock (_lock)
        {
            _receivers.RemoveAll(x => x.ContactType == contactType);
            foreach (IMessageReceiver receiver in receivers)
            {
                if (!_receivers.Contains(receiver))
                {
                    _receivers.Add(receiver);
                }
            }
        }
    }

    /// <summary>The registered receivers that match, in the order they were added.</summary>
    public IReadOnlyList<IMessageReceiver> GetReceivers(Func<IMessageReceiver, bool> predicate)
    {
        ArgumentNullException.ThrowIfNull(predicate);

        lock (_lock)
        {
            return _receivers.Where(predicate).ToList();
        }
    }

    /// <summary>
    /// Delivers the message to each receiver, once per target. All deliveries are started before the
    /// first is awaited, so a message sent next is queued behind this one at every target. A failing
    /// receiver is logged and does not stop the others.
    /// </summary>
    public Task SendAsync(IMessage message, IEnumerable<IMessageReceiver> receivers)
    {
        ArgumentNullException.ThrowIfNull(message);
        ArgumentNullException.ThrowIfNull(receivers);

        List<Task> deliveries = receivers
            .Where(x => x is not null)
            .DistinctBy(x => x.Target)
            .Select(receiver => DeliverAsync(receiver, message))
            .ToList();

        return deliveries.Count == 0 ? Task.CompletedTask : Task.WhenAll(deliveries);
    }

    private static async Task DeliverAsync(IMessageReceiver receiver, IMessage message)
    {
        try
        {
            await receiver.ReceiveAsync(message).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            RunnerLogger.Error($"Message {message.Id} was not delivered to {receiver.GetType().Name} of contact {receiver.ContactGuid}: {exception.Message}");
        }
    }
}
