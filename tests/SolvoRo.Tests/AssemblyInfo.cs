using Xunit;

// The app keeps singletons (User, Matrix, Device, Application.Current) and the phone is one at a time: tests run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
