// Stand-in for Awesome.Worker.Base: a worker that calls Elapsed every interval after Start and logs what it throws.
using Serilog;

namespace Awesome.Worker.Base;

public abstract class BaseWorker : IDisposable
{
    private readonly string _name;
    private readonly TimeSpan _interval;
    private Timer _timer;

    protected BaseWorker(string name, TimeSpan interval, ILogger logger)
    {
        _name = name;
        _interval = interval;
        Logger = logger;
    }

    protected ILogger Logger { get; }

    public abstract void Elapsed();

    public void Start() => _timer = new Timer(_ => Tick(), null, _interval, Timeout.InfiniteTimeSpan);

    private void Tick()
    {
        try
        {
            Elapsed();
        }
        catch (Exception ex)
        {
            Logger.Error(ex, "Worker {Worker} failed", _name);
        }

        lock (this)
        {
            _timer?.Change(_interval, Timeout.InfiniteTimeSpan);
        }
    }

    public void Dispose()
    {
        lock (this)
        {
            _timer?.Dispose();
            _timer = null;
        }
    }
}
