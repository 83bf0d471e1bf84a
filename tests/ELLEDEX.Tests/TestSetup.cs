using Xunit;

// The tests share process-wide settings (ELLEDEX_HOME, server address), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
