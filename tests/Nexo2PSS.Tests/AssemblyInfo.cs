using Xunit;

// The tests share one database, the registry and WinForms, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
