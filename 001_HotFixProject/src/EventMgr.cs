// ReSharper disable once CheckNamespace
public class EventMgr : EventDispatcher
{
    private static EventMgr instance;

    public static EventMgr Instance
    {
        get
        {
            // Created on first access; every caller then shares this one dispatcher.
            if (instance == null) instance = new EventMgr();
            return instance;
        }
    }
}
