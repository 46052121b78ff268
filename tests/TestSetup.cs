using Xunit;

// The program keeps its configuration and connection strings in statics, and the tests share one database:
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
