using Xunit;

// The stand-ins read STUB_JOURNAL and some jobs change the working directory: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
