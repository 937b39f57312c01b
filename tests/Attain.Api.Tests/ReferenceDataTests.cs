/*
 * Switches link type 2 on for item type 4, reads the link types offered for item type 4, then
 * switches it off and reads again, all on the one program that the collection's tests share.
 */
namespace Attain.Api.Tests;

[Collection(ProgramCollection.Name)]
public class ReferenceDataTests
{
    private readonly AttainApiFactory _factory;

    public ReferenceDataTests(AttainApiFactory factory) => _factory = factory;

    [Fact]
    public async Task A_link_type_switched_on_for_an_item_type_is_offered_for_it_until_switched_off()
    {
        using var client = await _factory.CreateAdministratorClientAsync();

        await client.GetResultAsync("/api/v7/settings/links/linktypeactive?id=2&itemType=4&active=true");
        var on = (await client.GetResultAsync("/api/v7/links/types?item1TypeId=4")).AsArray();
        await client.GetResultAsync("/api/v7/settings/links/linktypeactive?id=2&itemType=4&active=false");
        var off = (await client.GetResultAsync("/api/v7/links/types?item1TypeId=4")).AsArray();

        // Both reads finish before these checks, so link type 2 is already switched off again even
        // when an assertion fails.
        Assert.Contains(on, t => (int)t["id"] == 2);
        Assert.DoesNotContain(off, t => (int)t["id"] == 2);
    }
}
