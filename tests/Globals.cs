using Xunit;

namespace Tests;

/// <summary>
/// Tests that replace Core.Globals' settings run one at a time.
/// </summary>
[CollectionDefinition("Globals", DisableParallelization = true)]
public class GlobalsCollection
{
}
