// The phone stand-in's Application.Current, the UI queue and the proxy setting are shared by the whole process.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
