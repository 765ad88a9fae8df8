using Xunit;

// The program's clock, culture and paths are static: tests that set them run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
