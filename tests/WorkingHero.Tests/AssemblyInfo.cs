// The engine stand-in is global state (objects, time, PlayerPrefs), so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
