using Xunit;

// The engine stand-in is one process-wide world (objects, PlayerPrefs, the frame loop): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
