using Xunit;

namespace InstanceControllerWorker.Tests
{
    /// <summary>
    /// The worker's state is static, so every test runs in this one collection, one at a time.
    /// </summary>
    [CollectionDefinition("Role")]
    public class RoleCollection : ICollectionFixture<RoleFixture>
    {
    }
}
