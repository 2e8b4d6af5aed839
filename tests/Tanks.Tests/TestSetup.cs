using Xunit;

// The engine keeps one scene, one frame loop and one set of PlayerPrefs per process, as the player does:
// the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
