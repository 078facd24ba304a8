using Xunit;

// Logger, the settings singletons and the usage log are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
