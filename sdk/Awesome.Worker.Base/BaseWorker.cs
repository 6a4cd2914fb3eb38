/*
 * Calls a subclass's Elapsed repeatedly on a one-shot timer that is re-armed only after each run
 * returns, so runs never overlap and the interval counts from the end of the last run. Start arms
 * the first tick, and the timer doubles as the lock that makes Dispose wait for a run in progress.
 */
using System;
using System.Threading;
using Serilog;

namespace Awesome.Worker.Base
{
  public abstract class BaseWorker : IDisposable
  {
    private readonly string _name;
    private readonly TimeSpan _interval;
    private readonly ILogger _logger;
    private readonly Timer _timer;
    private bool _disposed;

    protected BaseWorker(string name, TimeSpan interval, bool autoStart, ILogger logger)
    {
      _name = name;
      _interval = interval;
      _logger = logger;
      _timer = new Timer(_ => Run());
      if (autoStart)
        Start();
    }

    public void Start()
    {
      _logger.Information("Worker {Worker:l} started, every {Interval}", _name, _interval);
      lock (_timer)
        _timer.Change(_interval, Timeout.InfiniteTimeSpan);
    }

    public abstract void Elapsed();

    // Waits for a run in progress: no run starts once the worker is disposed.
    public void Dispose()
    {
      lock (_timer)
      {
        _disposed = true;
        _timer.Dispose();
      }
    }

    private void Run()
    {
      lock (_timer)
      {
        if (_disposed)
          return;
        try
        {
          Elapsed();
        }
        catch (Exception ex)
        {
          // A failing run is logged and the timer is still re-armed, so the worker keeps going.
          _logger.Error(ex, "Worker {Worker:l} failed: {ErrorMessage}", _name, ex.Message);
        }
        _timer.Change(_interval, Timeout.InfiniteTimeSpan);
      }
    }
  }
}
