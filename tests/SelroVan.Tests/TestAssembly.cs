using Xunit;

// The rules engine, the engine stand-in and the network stand-in keep their worlds in static state,
// so the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
