/*
 * Timers read against Time.time. The base class records a start time and formats seconds as
 * minutes:seconds:milliseconds. The countdown reports remaining time and raises an event once it
 * is polled after expiry, and the forward timer measures elapsed time and can freeze it. None of
 * them tick on their own; callers must read Current or call CheckFinished.
 */
using UnityEngine;


/// <summary>
/// Parameterless signature used by CountDownTimer.OnFinished.
/// </summary>
public delegate void VoidDelegate();

public class Timer
{
    protected bool _started = false;
    protected float _startTime = -1f;

    public Timer()
    {
    }

    public void Start()
    {
        // A second Start is ignored; only Restart resets the start time.
        if (_started) return;

        _startTime = Time.time;
        _started = true;
    }

    public virtual float Current
    {
        get { return 0; }
    }

    public virtual void Restart()
    {
        _startTime = Time.time;
        _started = true;
    }

    /// <summary>
    /// For example, 75.5 seconds is 75500 ms: "1" for minutes, then 15500 ms gives ":15", then 500
    /// ms gives ":500", so "1:15:500". Likewise 5.05 seconds gives "0:05:050".
    /// </summary>
    public string Display()
    {
        int ti = Mathf.RoundToInt(Current * 1000);

        string r = string.Empty;

        if (ti < 60000) r += "0";
        else { r += ti / 60000; }

        ti = ti % 60000;

        if (ti < 10000) r += ":0";
        else r += ":";

        r += ti / 1000;

        ti = ti % 1000;

        r += ":";

        if (ti < 100) r += "0";
        if (ti < 10) r += "0";

        r += ti;

        return r;
    }

    /// <summary>
    /// The same formatting as the instance method, applied to any value.
    /// </summary>
    public static string Display(float ti)
    {
        int time = Mathf.RoundToInt(ti * 1000);

        string r = string.Empty;

        if (time < 60000) r += "0";
        else { r += time / 60000; }

        time = time % 60000;

        if (time < 10000) r += ":0";
        else r += ":";

        r += time / 1000;

        time = time % 1000;

        r += ":";

        if (time < 100) r += "0";
        if (time < 10) r += "0";

        r += time;

        return r;
    }
}

public class CountDownTimer : Timer
{
    private float _countdownTime;
    private bool _finished = false;

    public CountDownTimer(float countdownTime) : base()
    {
        _countdownTime = countdownTime;
    }

    public event VoidDelegate OnFinished;

    public bool Finished { get { return _finished; } }

    public override float Current
    {
        get
        {
            // Before Start it reports the full duration; afterwards, the remaining time clamped at
            // 0.
            if (!_started) return _countdownTime;
            return Mathf.Max(0f, _countdownTime - (Time.time - _startTime));
        }
    }

    public override void Restart()
    {
        base.Restart();
        _finished = false;
    }

    public bool CheckFinished()
    {
        // The event fires at most once per start, because _finished blocks repeats until Restart
        // clears it.
        if(_started == false) return false;
        if (_finished == true) return false;

        if (Time.time - _startTime >= _countdownTime)
        {
            _finished = true;
            if (OnFinished != null)
                OnFinished();
            return true;
        }

        return false;
    }

}

public class ForwardTimer : Timer
{
    private float _finalTime = -1;

    public ForwardTimer() : base()
    {
    }

    public float FinalTime { get { return _finalTime; } }

    public override float Current
    {
        get
        {
            // After Stop, the value stays frozen at the stopped time until Restart.
            if (_finalTime > 0) return _finalTime;
            if (_started == false) return 0f;

            return Time.time - _startTime;
        }
    }

    public void Stop()
    {
        _finalTime = Time.time - _startTime;
    }

    public override void Restart()
    {
        base.Restart();
        _finalTime = -1;
    }
}
