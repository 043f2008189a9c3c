// Stand-in for the Thinktecture adapter packages, which no registry here serves: the stopwatch
// that src uses, handing on to System.Diagnostics.Stopwatch.
using System;
using System.Diagnostics;

namespace Thinktecture.Diagnostics
{
    public interface IStopwatch : IWrapper<Stopwatch>
    {
        TimeSpan Elapsed { get; }

        void Stop();
    }
}

namespace Thinktecture.Diagnostics.Adapters
{
    public class StopwatchAdapter : Adapter<Stopwatch>, IStopwatch
    {
        public StopwatchAdapter(Stopwatch stopwatch)
            : base(stopwatch)
        {
        }

        public TimeSpan Elapsed => Implementation.Elapsed;

        public void Stop() => Implementation.Stop();

        public static IStopwatch StartNew() => new StopwatchAdapter(Stopwatch.StartNew());
    }
}
