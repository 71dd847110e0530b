using Xunit;

// Alerter.StaticAlerter and TempFileManager.Instance are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
