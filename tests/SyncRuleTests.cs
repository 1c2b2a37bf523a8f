/*
 * Checks the local sync bookkeeping: a row saved in the repository is returned once by
 * FctsToSyncGet, and after SyncSendComplete it is no longer returned.
 */
using AttendMobile.Models;
using Xunit;

namespace AttendMobile.Tests;

[Collection("app")]
public class SyncRuleTests
{
    readonly Backend _backend;
    public SyncRuleTests(Backend backend) { _backend = backend; }

    [Fact]
    public async Task ASavedRowGoesToTheNextSyncOnceThenNoMore()
    {
        _backend.StartPhone();
        var fct = new Fct { id = Guid.NewGuid(), childId = 1, targetedBehavior = "hitting" };
        await App.Repo.FctSave(fct);

        var first = await App.Repo.FctsToSyncGet();
        // This call, between the two reads, is what clears the pending mark.
        await App.Repo.SyncSendComplete();
        var second = await App.Repo.FctsToSyncGet();

        Assert.Equal(fct.id, Assert.Single(first).id);
        Assert.Empty(second);
    }
}
