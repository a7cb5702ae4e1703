/*
 * Drives a vector store end to end against the GPT service fixture. Two texts go in as chunks that
 * carry their metadata, and adding the same text again is checked to leave the chunk count
 * unchanged. Searches are checked for ranking and for metadata filtering. The store is then saved
 * to a JSON file, loaded into a fresh store and searched again, and one chunk is deleted at the
 * end.
 */
using System.IO.Abstractions;
using EVVIVIO.GPT.Engine;
using Vector;

namespace Tests.GPT;

[Collection("GPT service")]
public class VectorStoreTests(GptServiceFixture service)
{
    private const string Pets = "Cats sleep for most of the day and hunt at night. Dogs need a walk every morning and like to play fetch in the park.";
    private const string Billing = "The invoice must be paid by Friday. Late payments are charged a fee of five percent.";

    [Fact]
    public async Task Documents_are_chunked_searched_filtered_deleted_saved_and_loaded()
    {
        var engine = new PIXGPTEngine(service.Url);
        var db = new InMemoryVectorDB(engine, new FileSystem());
        var pets = new Dictionary<string, string> { ["topic"] = "pets" };
        await db.AddDocumentAsync(Pets, 12, 0, pets, CancellationToken.None);
        await db.AddDocumentAsync(Billing, 12, 0, new Dictionary<string, string> { ["topic"] = "billing" }, CancellationToken.None);
        // This count, taken before the pets text is added a second time, is the baseline. The
        // repeat add must not change it, and a value above two shows the texts were split into
        // several chunks.
        var count = db.GetDocuments().Count;
        await db.AddDocumentAsync(Pets, 12, 0, pets, CancellationToken.None);

        Assert.True(count > 2);
        Assert.Equal(count, db.GetDocuments().Count);
        var best = (await db.SearchAsync("When does the bill have to be paid?", 1, null, CancellationToken.None)).Single();
        Assert.Contains("invoice", best.Content);
        // The pets filter must win over relevance: even a billing question returns only chunks
        // tagged pets.
        var filtered = await db.SearchAsync("When does the bill have to be paid?", 10, pets, CancellationToken.None);
        Assert.NotEmpty(filtered);
        Assert.All(filtered, r => Assert.Equal("pets", r.Metadata["topic"]));

        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        db.SaveToFile(file);
        var loaded = new InMemoryVectorDB(engine, new FileSystem());
        loaded.LoadFromFile(file);
        File.Delete(file);
        // The loaded store must rank the same chunk first, which shows that chunk IDs survive the
        // save and load through the file.
        Assert.Equal(best.ID, (await loaded.SearchAsync("When does the bill have to be paid?", 1, null, CancellationToken.None)).Single().ID);

        await loaded.DeleteDocument(best.ID, CancellationToken.None);
        // Using count as the limit asks for every chunk, so the deleted chunk could not be hidden
        // beyond the limit.
        Assert.DoesNotContain(await loaded.SearchAsync("When does the bill have to be paid?", count, null, CancellationToken.None), r => r.ID == best.ID);
    }
}
