// The tests share Splat's locator, the process's environment settings and Avalonia's one UI
// thread, on which a waiting test's time runs out while others work: one collection runs at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]
