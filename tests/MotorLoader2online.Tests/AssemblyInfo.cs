using Xunit;

// The FAQ window shares process-wide state (its settings, the working directory, the database
// counters), so the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
