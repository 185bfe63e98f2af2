// The game keeps static state (Settings.Instance, Platform, the engine stand-in), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
