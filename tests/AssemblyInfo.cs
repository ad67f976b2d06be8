using Xunit;

// The add-in keeps its host in static state (ServicesSupplier, ServiceManager): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
