// Start job (jobs.md §4, 1): an unattended start opens its entity the way RefreshControl.SRVCommand does, through
// the SQL Server stand-in: the user in the entity, the entity's data warehouse, then the entity's metadata.
using EvveRo.RENBELIX;
using Xunit;

namespace EvveRo.Tests
{
    [DialogGuard]
    public class StartTests
    {
        [Fact]
        public void OpenEntity_LoadsTheEntityAndActivatesItsWarehouse()
        {
            Default.vEntity_EntityID = "";
            DSDataWarehouse.DBName = "";

            StandIn.OpenEntity();

            Assert.Equal("1", Default.vEntity_EntityID.Trim());
            Assert.Equal("EvveRoDW", DSDataWarehouse.DBName);
        }
    }
}
