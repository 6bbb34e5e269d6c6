using Xunit;

// The toolkit keeps its settings in singletons and files, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
