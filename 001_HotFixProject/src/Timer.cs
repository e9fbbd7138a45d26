/*
 * Frame-driven timer: Start hooks Loop into GameMgr's mono update action, and Loop fires the
 * action whenever accumulated frame time reaches Interval. Stop unhooks it once ExecCount reaches
 * LoopCount; a LoopCount of 0 repeats until Stop is called.
 */
using System;
using UnityEngine;

/// <summary>
/// 计时器
/// </summary>
public class Timer : ITimer
{
    bool _isStart = false;
    float _time = 0;
    Action _action;

    public float Interval { get; set; }
    public int LoopCount { get; set; }
    public int ExecCount { get; set; }

    public static Timer Start(float interval, Action action, int loop = 1)
    {
        Timer timer = new Timer(interval, loop);
        timer.Start(action);
        return timer;
    }

    public bool IsStart
    {
        get { return _isStart; }
    }

    public Timer(float interval, int loop = 1)
    {
        this.Interval = interval;
        this.LoopCount = loop;
    }

    /// <summary>
    /// 循环次数清零
    /// </summary>
    public void Reset()
    {
        ExecCount = 0;
    }
    public void Start(Action action)
    {
        this._action = action;
        // The flag guards against subscribing Loop twice when Start is called again.
        if (!_isStart)
            GameMgr.Instance.mono.updateAction += Loop;
        _isStart = true;
    }

    public void Stop()
    {
        if (_isStart)
            GameMgr.Instance.mono.updateAction -= Loop;
        _isStart = false;
        _action = null;
    }

    protected void Loop()
    {
        _time += Time.deltaTime;
        if (_time >= Interval)
        {
            // Fires at most once per frame, and any time beyond Interval is dropped when _time
            // resets.
            ExecCount++;
            _time = 0;
            _action?.Invoke();
        }
        // ExecCount survives Stop, so a finished timer restarted without Reset stops again on its
        // first frame.
        if (LoopCount != 0 && ExecCount >= LoopCount)
            Stop();
    }
}


public interface ITimer
{
    void Start(Action action);

    void Stop();
}
