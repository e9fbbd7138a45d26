/*
 * Checks the event dispatcher's routing by event type, and the Utils random and timestamp helpers,
 * with no engine needed.
 */
using System;
using System.Collections.Generic;
using Xunit;

// The hot-fix part's pure rules: the event dispatcher and the time/random helpers.
public class HotFixRuleTests
{
    [Fact]
    public void EventDispatcherDispatchesByTypeAndByInstance()
    {
        var dispatcher = new EventDispatcher();
        var calls = new List<string>();
        Action<object, IEvent> first = (sender, e) => calls.Add("first:" + sender + ":" + ((e as GameMusicEvent)?.state.ToString() ?? "null"));
        Action<object, IEvent> second = (sender, e) => calls.Add("second");
        dispatcher.AddListener<GameMusicEvent>(first);
        dispatcher.AddListener<GameMusicEvent>(second);
        dispatcher.AddListener<GameEndEvent>((sender, e) => calls.Add("end"));

        // Dispatching by type alone calls each listener of that type in the order added, passing a
        // null event.
        dispatcher.Dispatch<GameMusicEvent>("s");
        Assert.Equal(new[] { "first:s:null", "second" }, calls);

        calls.Clear();
        // An instance is routed by its runtime type and reaches the listeners unchanged.
        dispatcher.Dispatch("s", new GameMusicEvent(3));
        Assert.Equal(new[] { "first:s:3", "second" }, calls);

        calls.Clear();
        dispatcher.RemoveListener<GameMusicEvent>(first);
        dispatcher.Dispatch("s", new GameMusicEvent(1));
        dispatcher.Dispatch<GameStartEvent>("s");
        // A type with no listeners and a null event both reach nobody, so only the remaining
        // listener ran.
        dispatcher.Dispatch("s", null);
        Assert.Equal(new[] { "second" }, calls);

        calls.Clear();
        dispatcher.RemoveListener<GameMusicEvent>(second);
        dispatcher.Dispatch<GameMusicEvent>("s");
        dispatcher.Dispatch<GameEndEvent>("s");
        // Removing the last listener of one type leaves other types' listeners working.
        Assert.Equal(new[] { "end" }, calls);
    }

    [Fact]
    public void RandomIntRangeIncludesBothEnds()
    {
        var seen = new HashSet<int>();
        // Two hundred draws make missing either end very unlikely, so the set shows both bounds
        // are inclusive.
        for (int i = 0; i < 200; i++)
            seen.Add(Utils.Random(1, 3));
        Assert.Equal(new HashSet<int> { 1, 2, 3 }, seen);
    }

    [Fact]
    public void TimestampsConvertBothWays()
    {
        // Thirteen digits are milliseconds, anything else seconds, from an epoch eight hours ahead.
        Assert.Equal(new DateTime(1970, 1, 1, 8, 16, 40), Utils.GetTime(1000L));
        // Thirteen digits, so milliseconds: 1600000000.5 s is 12:26:40.5 UTC, shown eight hours
        // later.
        Assert.Equal(new DateTime(2020, 9, 13, 20, 26, 40, 500), Utils.GetTime(1600000000500L));
        long now = Utils.GetTime(DateTime.Now);
        // Converting back gives Unix milliseconds, within one second of the system clock.
        Assert.InRange(now - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), -1000, 1000);
    }
}
