using Xunit;

// Mono's WinForms can't drive forms on two test threads at once (a modal status window of one test
// never gets its close while another collection's dialog runs): the tests run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
