// ReSharper disable once CheckNamespace

public abstract class Event : IEvent
{
    /// <summary>
    /// The id is the hash of the runtime type, so it equals the key EventDispatcher computes from
    /// typeof(T) for the same event class.
    /// </summary>
    public int Id => GetType().GetHashCode();
}

public class UIOpenEvent : Event
{
    public IViewBase ui;
}

public class UICloseEvent : Event
{
    public IViewBase ui;
}

public class PlayerChangeEvent : Event
{
}

public class GameStartEvent : Event
{
}

public class GameEndEvent : Event
{
}

public class GameMusicEvent : Event
{
    public int state;

    public GameMusicEvent(int state)
    {
        this.state = state;
    }
}

public class GameTimeStartEvent : Event
{
}
