/*
 * Exercises Cabinet.Portable's document, checkout, template, upload and search calls against the
 * test server. Each test signs in as alice for a fresh token. ListAsync lists a folder of cabinet
 * 1 sorted by title, and Read drains a returned stream into bytes so content can be compared. Some
 * tests change server data, such as checkouts and new documents, and later reads in the same test
 * confirm the change.
 */
using System.Net.Http.Headers;
using System.Text;
using Cabinet.Portable;
using Cabinet.Portable.Enumerations;
using Cabinet.Portable.Models.Document;
using Cabinet.Portable.Models.Search;

namespace MobileApp.Tests;

/// <summary>Documents, files, checkout, templates, upload and search through Cabinet.Portable.</summary>
public class PortableDocumentTests(ServerFixture fixture) : IClassFixture<ServerFixture>
{
    readonly CancellationToken ct = CancellationToken.None;
    readonly clsDocument documents = new();
    string Url => fixture.Url;

    async Task<string> SignInAsync() => (await new clsSession().LoginAsync(Url, ct, "alice", "alice123", "RECORDS", "")).Token;

    /// <summary>
    /// The criterion with nothing after contains matches every document. The page is 1-based and
    /// size is the page length, as the paging test shows.
    /// </summary>
    Task<List<DocumentModel>> ListAsync(string token, int folderID, int tabID, int page, int size) =>
        documents.GetDocumentsAsync(Url, token, ct, 1, folderID, "cmd:like:contains:", tabID, page, size, DocumentSortOn.Title, 0, 0, "", "");

    static byte[] Read(Stream s)
    {
        // Copies from the stream's current position to its end.
        using var copy = new MemoryStream();
        s.CopyTo(copy);
        return copy.ToArray();
    }

    [Fact]
    public async Task DocumentList_PagesByTitle_FiltersByTab_KeepsAttachmentsApart()
    {
        string token = await SignInAsync();
        // Folder 1 holds four documents. With a size of 3, page 1 has three, page 2 has one and
        // page 3 has none, and each document carries the full count of 4.
        var page1 = await ListAsync(token, 1, 0, 1, 3);
        Assert.Equal(["Account reminder", "Invoice 1001", "Service contract"], page1.Select(d => d.Title));
        Assert.Equal(4, page1[0].TotalDocumentCount);
        Assert.Equal("Welcome letter", Assert.Single(await ListAsync(token, 1, 0, 2, 3)).Title);
        Assert.Empty(await ListAsync(token, 1, 0, 3, 3));

        // Tab 0 returned all four documents, while tab 1 narrows the list to two titles.
        Assert.Equal(["Account reminder", "Welcome letter"], (await ListAsync(token, 1, 1, 1, 20)).Select(d => d.Title));

        // The attachment is not among the four titles listed; it only comes back as a child of
        // Service contract.
        var contract = page1.Single(d => d.Title == "Service contract");
        Assert.True(contract.HasAttachments);
        Assert.Equal("Signed signature page", Assert.Single(await documents.GetChildDocumentsAsync(Url, token, ct, 1, contract.DocumentID)).Title);
    }

    [Fact]
    public async Task DocumentInfo_GivesInformationKeywordsAndTrace()
    {
        string token = await SignInAsync();
        var info = await documents.GetDocumentInfoAsync(Url, token, ct, 1, 2);
        var i = Assert.Single(info.Info);
        Assert.Equal(("Invoice 1001", "Acme Corporation", "Invoices"), (i.DocumentTitle, i.DefaultFolderName, i.TabName));
        // Keywords are sorted before comparing because their order is not asserted.
        Assert.Equal(["acme", "invoice"], info.Keywords.Select(k => k.Keyword).OrderBy(k => k));
        Assert.Equal((2, "Corrected the total"), (info.Trace.Count, info.Trace[0].Remarks));
    }

    [Fact]
    public async Task PageCountAndPreview_GivePngPages_InTheSizeAsked()
    {
        string token = await SignInAsync();
        Assert.Equal(4, await documents.GetDocumentPageCountAsync(Url, token, ct, 1, 8));
        // Page 4 is the last of the four. Asked at 640x480, the PNG's IHDR height, stored
        // big-endian in bytes 20 to 23, must be 480.
        using var page = await documents.GetDocumentPreviewAsync(Url, token, ct, 1, 8, 4, null, ExtractionColorMode.Grayscale, ExtractionSizeMode.Size640x480);
        var png = Read(page);
        Assert.Equal([0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A], png.Take(8)); // PNG signature
        Assert.Equal(480, (png[20] << 24) | (png[21] << 16) | (png[22] << 8) | png[23]);
        // Page 5 is past the end and throws.
        await Assert.ThrowsAnyAsync<Exception>(() => documents.GetDocumentPreviewAsync(Url, token, ct, 1, 8, 5, null, ExtractionColorMode.Original, ExtractionSizeMode.SizeOriginal));

        // An image is its own single page.
        var photo = await documents.GetDocumentAsync(Url, token, ct, 2, 10);
        // For an image document, page 1 at original size and colour is the stored file, byte for
        // byte.
        using var preview = await documents.GetDocumentPreviewAsync(Url, token, ct, 2, 10, 1, null, ExtractionColorMode.Original, ExtractionSizeMode.SizeOriginal);
        using var file = await documents.DownloadDocumentAsync(Url, token, ct, photo, null);
        Assert.Equal(Read(file), Read(preview));
    }

    [Fact]
    public async Task Download_GivesTheFileAtPositionZero_AndReportsProgress()
    {
        string token = await SignInAsync();
        var doc = await documents.GetDocumentAsync(Url, token, ct, 1, 2);
        var progress = new List<(long Position, long Total)>();
        using var stream = await documents.DownloadDocumentAsync(Url, token, ct, doc, (p, t) => progress.Add((p, t)));
        // The returned stream is rewound to 0 and holds the whole file, and the final progress
        // report reaches FileSize of FileSize.
        Assert.Equal((0, doc.FileSize), (stream.Position, stream.Length));
        Assert.Equal("%PDF", Encoding.ASCII.GetString(Read(stream), 0, 4));
        Assert.Equal((doc.FileSize, doc.FileSize), progress[^1]);
    }

    [Fact]
    public async Task Checkout_ListUndoAndCheckIn_RefusedWhenOutAlready()
    {
        string token = await SignInAsync();
        var checkout = new clsCheckout();
        // A checkout by alice records status 13 with user 1 and lists the document among her
        // checkout items. A second checkout of the same document returns false rather than
        // throwing.
        Assert.True(await checkout.CheckoutDocumentAsync(Url, token, ct, 1, 6, "editing"));
        var doc = await documents.GetDocumentAsync(Url, token, ct, 1, 6);
        Assert.Equal((13, 1), (doc.StatusID, doc.StatusUserID));
        Assert.Equal(6, Assert.Single(await checkout.GetCheckoutItemsAsync(Url, token, ct)).DocumentID);
        Assert.False(await checkout.CheckoutDocumentAsync(Url, token, ct, 1, 6, "again"));

        // Undo returns the status to 0 and empties the checkout list.
        Assert.True(await checkout.UndoCheckoutDocumentAsync(Url, token, ct, 1, 6, ""));
        Assert.Equal(0, (await documents.GetDocumentAsync(Url, token, ct, 1, 6)).StatusID);
        Assert.Empty(await checkout.GetCheckoutItemsAsync(Url, token, ct));

        // Document 7 is out to bob: not alice's to take or undo.
        Assert.False(await checkout.CheckoutDocumentAsync(Url, token, ct, 1, 7, ""));
        Assert.False(await checkout.UndoCheckoutDocumentAsync(Url, token, ct, 1, 7, ""));

        // Check-in stores the new content, clears the checkout and leaves the caller's stream usable.
        Assert.True(await checkout.CheckoutDocumentAsync(Url, token, ct, 1, 3, ""));
        var content = Encoding.ASCII.GetBytes("%PDF-1.4\n% contract, second version\n");
        using var upload = new MemoryStream(content);
        // The stream can still be read after the call, so the check-in leaves it open for the
        // caller.
        Assert.True(await documents.CheckInDocumentAsync(Url, token, ct, 1, 3, "second version", ".pdf", upload));
        Assert.True(upload.CanRead);
        doc = await documents.GetDocumentAsync(Url, token, ct, 1, 3);
        Assert.Equal(0, doc.StatusID);
        using var stored = await documents.DownloadDocumentAsync(Url, token, ct, doc, null);
        // The downloaded bytes match the uploaded ones exactly, and no checkout remains.
        Assert.Equal(content, Read(stored));
        Assert.Empty(await checkout.GetCheckoutItemsAsync(Url, token, ct));
    }

    [Fact]
    public async Task CreateFromTemplate_GivesADocumentInTheFolder()
    {
        string token = await SignInAsync();
        // Template 1 "Customer Letter": text manager 3, extension 4 (txt), class 1.
        int id = await documents.CreateDocumentFromTemplateAsync(Url, token, ct, 1, 3, "Letter to Cedar", "", 3, 4, 1, 1, 0, 1, 0);
        var doc = await documents.GetDocumentAsync(Url, token, ct, 1, id);
        Assert.Equal(("Letter to Cedar", ".txt"), (doc.Title, doc.ExtensionName));
        Assert.Contains(await ListAsync(token, 3, 1, 1, 20), d => d.DocumentID == id);
    }

    [Fact]
    public async Task RawUpload_AsTheAppSendsIt_IsListedWithItsKeywords()
    {
        string token = await SignInAsync();
        // As TemplateMainPage builds it: only token and title escaped, raw StreamContent, not multipart.
        string title = "Site survey & notes";
        // Only the token and the title are escaped, so the & in the title becomes %26 and does not
        // split the query string; the numbers go in as they are.
        var uri = new Uri(string.Format("{0}/transfer/FileTransfer.aspx?Action={1}&Token={2}&CabinetID={3}&FolderID={4}&Title={5}&ManagerID={6}&ExtensionID={7}&ParentID={8}&TabID={9}&SecurityID={10}&TemplateID={11}&RetentionID={12}",
            Url, "createdocument", Uri.EscapeDataString(token), 1, 2, Uri.EscapeDataString(title), 3, 4, 0, 1, 1, 0, 0));
        var bytes = Encoding.UTF8.GetBytes("Drone survey of the roof.");
        var content = new StreamContent(new MemoryStream(bytes));
        // The quotes are part of the header values, and the file name is the title with its spaces
        // removed.
        content.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data") { Name = "\"files\"", FileName = "\"" + title.Replace(" ", "") + "\"" };
        content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
        using var client = new HttpClient();
        using var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, uri) { Content = content });
        string body = await response.Content.ReadAsStringAsync();
        // False here means the server reported no error; the new ID comes back in a DocumentID
        // response header.
        Assert.False(clsCabinetCommon.CheckResponseForError(response, body));
        int id = Convert.ToInt32(response.Headers.GetValues("DocumentID").ToArray()[0]);

        // Keywords are set in a separate call after the upload.
        await documents.SetDocumentKeywordsAsync(Url, token, ct, 1, id, [new DocumentKeywordModel { Keyword = "survey" }, new DocumentKeywordModel { Keyword = "roof" }]);
        var listed = Assert.Single(await ListAsync(token, 2, 1, 1, 20), d => d.DocumentID == id);
        Assert.Equal((title, ".txt"), (listed.Title, listed.ExtensionName));
        Assert.Equal(["roof", "survey"], (await documents.GetDocumentInfoAsync(Url, token, ct, 1, id)).Keywords.Select(k => k.Keyword).OrderBy(k => k));
        // The stored file is exactly the bytes sent, with no framing around them.
        using var stored = await documents.DownloadDocumentAsync(Url, token, ct, listed, null);
        Assert.Equal(bytes, Read(stored));
    }

    [Fact]
    public async Task Search_HonoursEachFlag_TheCabinetFilterAndTheLimit()
    {
        string token = await SignInAsync();
        var search = new clsSearch();
        // Builds one search from the three flags; the cabinet defaults to null and the hit limit
        // to 100.
        Task<SearchModel.SearchResultModel> Run(string text, bool folders, bool fullText, bool titles, string cabinet = null, int limit = 100) =>
            search.DoSearchAsync(Url, token, ct, new SearchModel.SearchInputModel
            {
                ItemSearchString = text, CabinetSearchString = cabinet, DoFolderSearch = folders, DoDocumentFTSSearch = fullText, DoDocumentTitleSearch = titles, LimitHits = limit
            });

        // "warehouse" is in titles, in file text and in a folder name: each flag answers for its own part.
        var titles = await Run("warehouse", false, false, true);
        Assert.Equal([11, 13], titles.DocumentTitle.Select(h => h.DocumentID).OrderBy(i => i));
        // Lists for parts not asked for may come back null, so they are read as empty.
        Assert.Empty(titles.DocumentText ?? []);

        var text = await Run("warehouse", false, true, false);
        Assert.Equal([9, 12], text.DocumentText.Select(h => h.DocumentID).OrderBy(i => i));
        Assert.Empty(text.DocumentTitle ?? []);

        var folders = await Run("warehouse", true, false, false);
        var hit = Assert.Single(folders.FolderIndexes);
        Assert.Equal((2, 4, "Warehouse Extension"), (hit.CabinetID, hit.FolderID, hit.DefaultFolderName));
        Assert.Empty(folders.DocumentTitle ?? []);

        Assert.Equal(["Invoice 1001", "Invoice 1002", "Invoice 190001", "Invoice 190002"],
            (await Run("invoice", false, false, true)).DocumentTitle.Select(h => h.Title).OrderBy(t => t));
        // Naming the cabinet narrows the four invoice titles to the two in cabinet 3.
        var inArchive = await Run("invoice", false, false, true, "Invoices 2019");
        Assert.Equal(2, inArchive.DocumentTitle.Count);
        Assert.All(inArchive.DocumentTitle, h => Assert.Equal(3, h.CabinetID));
        // An empty cabinet string with a limit of 2 caps the same four hits at two.
        Assert.Equal(2, (await Run("invoice", false, false, true, "", 2)).DocumentTitle.Count);
    }
}
