namespace ReactiveMarbles.ObservableEvents;

/// <summary>The event register of a type that has no events.</summary>
internal struct NullEvents
{
}
