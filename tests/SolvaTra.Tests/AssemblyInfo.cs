using Xunit;

// The parts under test keep their settings, caches and mail store in the user's folders, shared by all tests.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
