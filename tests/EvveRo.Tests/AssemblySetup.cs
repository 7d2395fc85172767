using Xunit;

// The program keeps its session in static state (Default, DSDataWarehouse, RefreshControl): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
