// Tests share static state (Log, the Forms platform, the device): run them one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
