// Stand-in for the maker's framework class Lanlavik.Diagnostics.Chrono: a named stopwatch.
using System.Diagnostics;

namespace Lanlavik.Diagnostics
{
    public class Chrono
    {
        private readonly Stopwatch stopwatch = new Stopwatch();

        public Chrono(string id)
        {
            Id = id;
        }

        public string Id { get; }

        public long MilliSeconds => stopwatch.ElapsedMilliseconds;

        public void Start() => stopwatch.Start();

        public void Stop() => stopwatch.Stop();
    }
}
