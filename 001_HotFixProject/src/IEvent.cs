/// <summary>
/// Exposes only an integer Id; listener handlers receive events typed as IEvent.
/// </summary>
public interface IEvent
{
    int Id { get; }
};
