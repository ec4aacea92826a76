/*
 * Tests filing new documents into a seeded client folder through the template wizard: from a
 * template, and by importing a picture, a photo, a tray file or several files at once. Each test
 * signs in and opens the folder with OpenFolder, picks a New choice, and steps through the wizard
 * with Next. It then checks the screen and, through Held, what the server stored. Pictures are
 * written to a temporary folder that DisposeAsync deletes. WatchOverlay records the wizard
 * overlay's messages as they change, because they are gone by the time a step returns.
 */
using Cabinet.Portable;
using IxbeLio.SharedUI;
using IxbeLio.UI.Templates;
using Xamarin.Forms;

namespace MobileApp.Tests;

/// <summary>J22 new from a template, J23 imports: from a folder's document list, New.</summary>
[Collection("App")]
public class TemplateImportJobTests : IAsyncLifetime
{
    readonly AppDriver app = new();
    /// <summary>
    /// xUnit creates a new class instance per test, so each test gets its own folder; DisposeAsync
    /// deletes it recursively after the app is disposed.
    /// </summary>
    readonly string pictures = Directory.CreateTempSubdirectory("pictures").FullName;

    public Task InitializeAsync() => app.InitializeAsync();
    public async Task DisposeAsync()
    {
        await app.DisposeAsync();
        Directory.Delete(pictures, true);
    }

    string Picture(string name, int size = 900)
    {
        string path = Path.Combine(pictures, name);
        // The file is the given size plus the four bytes around it, so size 200_000 gives the
        // 200_004 bytes checked later.
        File.WriteAllBytes(path, [0xFF, 0xD8, .. Enumerable.Repeat((byte)7, size), 0xFF, 0xD9]);
        return path;
    }

    /// <summary>Signs in and opens Clients, Acme Corporation.</summary>
    void OpenFolder(string user = "alice", string password = "alice123")
    {
        app.Start();
        app.SignIn(user, password);
        // The folder list may still be loading when the tap returns.
        string folders = app.Run("tap Clients");
        // Waits up to 20 times 250 ms, about five seconds, for the folder row, then taps it in any
        // case.
        for (int i = 0; i < 20 && !folders.Contains("row: Acme Corporation"); i++)
            folders = app.Run("wait 250");
        app.Run("tap \"Acme Corporation\"");
    }

    string New(string choice)
    {
        app.Run("tap New");
        return app.Run("answer " + choice);
    }

    string Next(string button = "Next") => app.Run("tap " + button);

    /// <summary>Every message the wizard's overlay shows from now on; onMessage may tap the overlay.</summary>
    List<string> WatchOverlay(Action<string, TapOutView> onMessage = null)
    {
        var seen = new List<string>();
        app.Phone.OnMainThread(() =>
        {
            // Hooks the overlay of the topmost template wizard in the modal stack; only
            // TapOutMessage changes are recorded, in the order they happen, into the list the test
            // reads afterwards.
            var tapOut = app.Phone.App.MainPage.Navigation.ModalStack.OfType<TemplateMainPage>().Last().FindByName<TapOutView>("ViewTapOut");
            tapOut.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName != nameof(TapOutView.TapOutMessage))
                    return;
                seen.Add(tapOut.TapOutMessage);
                onMessage?.Invoke(tapOut.TapOutMessage, tapOut);
            };
            return 0;
        });
        return seen;
    }

    /// <summary>
    /// Fires the first tap recognizer of the overlay content directly, as a user's tap on the
    /// overlay would.
    /// </summary>
    static void TapOut(TapOutView view) => view.Content.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view.Content);

    /// <summary>What the server holds for the documents of Acme Corporation with this title.</summary>
    static async Task<List<(string Title, long Size, string Tab, string[] Keywords)>> Held(Func<string, bool> title)
    {
        var cls = new clsDocument();
        // Lists the documents with the app's current token; those passing the title filter are
        // taken in DocumentID order and each one's info is fetched for its tab and keywords, so
        // the assertions can index a stable order.
        var docs = await cls.GetDocumentsAsync(IxbeLio.App.ServerURL, IxbeLio.App.Token, default, 1, 1, "", 0, 1, 100, default, 0, 0, "", "");
        var held = new List<(string, long, string, string[])>();
        foreach (var d in docs.Where(d => title(d.Title)).OrderBy(d => d.DocumentID))
        {
            var info = await cls.GetDocumentInfoAsync(IxbeLio.App.ServerURL, IxbeLio.App.Token, default, 1, d.DocumentID);
            held.Add((d.Title, d.FileSize, info.Info[0].TabName, info.Keywords.Select(k => k.Keyword).ToArray()));
        }
        return held;
    }

    [Fact]
    public async Task NewFromTemplateRefusesAnEmptyRequiredSegmentThenFilesWithTheTemplatesPresetsAndKeywords()
    {
        OpenFolder();
        New("New");
        string specs = app.Run("row \"Supplier Invoice\"");
        Assert.Contains("[5] picker: Invoices", specs);
        // The template presets security and retention and disables both pickers; picking on a
        // disabled one is refused.
        Assert.Contains("[7] picker: Confidential (3 items) (disabled)", specs);
        Assert.Contains("[9] picker: Keep 7 years (3 items) (disabled)", specs);
        Assert.StartsWith("that picker is disabled", app.Run("pick 7 \"Non Sensitive\""));
        Next();
        app.Run("type 5 4711");
        // Next is refused while a required segment is empty; once both are filled, the confirm
        // screen shows the title assembled from the segments and the filing path.
        Assert.Contains("required segments missing a value", Next());
        app.Run("answer Ok");
        app.Run("pick 7 Contoso");
        string confirm = Next();
        Assert.Contains("\"Invoice 4711 Supplier Contoso\"", confirm);
        Assert.Contains("Head Office | Clients | Acme Corporation | Invoices", confirm);
        // Keywords separated by "; " are stored as separate keywords in the typed order, as the
        // final check shows.
        app.Run("type keyword1 acme; invoice");
        Assert.Contains("Document Filed", Next("File"));
        Assert.Contains("row: Invoice 4711 Supplier Contoso", app.Run("answer Ok"));
        var held = Assert.Single(await Held(t => t == "Invoice 4711 Supplier Contoso"));
        Assert.Equal("Invoices", held.Tab);
        Assert.Equal(["acme", "invoice"], held.Keywords);
    }

    [Fact]
    public void APresetClassTheUserMayNotFileInLeavesTheFirstClassPicked()
    {
        OpenFolder("bob", "bob123");
        New("New");
        // Customer Letter presets Management Only, which bob may not file in.
        app.Phone.OnMainThread(() => ((IEnumerable<IxbeLio.ViewModels.DocumentTemplateViewModel>)app.Phone.App.MainPage.Navigation.ModalStack.OfType<TemplateMainPage>().Last()
            .TemplateSelectorRef.FindByName<ListView>("lstTemplates").ItemsSource).First(t => t.TemplateName == "Customer Letter").DocumentSecurityID = 3);
        Assert.Contains("[7] picker: Non Sensitive (2 items)", app.Run("row \"Customer Letter\""));
        Assert.Contains("row: Subject", Next());
    }

    [Fact]
    public async Task ImportAndTakePhotoUploadThePictureWithProgressAndKeywords()
    {
        OpenFolder();
        foreach (var (choice, file) in new[] { ("Import", "receipt.jpg"), ("Take Photo", "site.jpg") })
        {
            // Queues the file that the picker or camera returns next; Import uses the file name as
            // the default title, while Take Photo proposes a name starting "Cabinet_".
            app.Run("picture " + Picture(file, 200_000));
            New(choice);
            app.Run("row \"Scanned Page\"");
            Assert.Contains(choice == "Import" ? "entry: \"receipt\"" : "entry: \"Cabinet_", Next());
            app.Run("type 7 Signed page");
            Next();
            app.Run("type keyword1 signed; " + file);
            var overlay = WatchOverlay();
            Assert.Contains("Document Filed", Next("File"));
            // Upload progress is only visible through the overlay watcher, since the screen
            // returned by Next shows the final message.
            Assert.Contains("Uploading 100%", overlay);
            Assert.Contains("Description Signed page", app.Run("answer Ok"));
        }
        var held = await Held(t => t.EndsWith(" Description Signed page"));
        Assert.Equal(2, held.Count);
        Assert.Equal("receipt Description Signed page", held[0].Title);
        Assert.StartsWith("Cabinet_", held[1].Title);
        Assert.All(held, h => Assert.Equal(200_004, h.Size));
        Assert.Equal(["signed", "receipt.jpg"], held[0].Keywords);
        Assert.Equal(["signed", "site.jpg"], held[1].Keywords);
    }

    [Fact]
    public async Task ImportFromTrayDeletesTheTrayFileOnlyWhenAsked()
    {
        OpenFolder();
        // Tray files live under the device folder; each holds "notes of " plus its name, 9 + 6 =
        // 15 bytes, which the size check at the end relies on.
        string tray = Path.Combine(app.Phone.DeviceFolder, "DocumentTray");
        Directory.CreateDirectory(tray);
        foreach (var name in new[] { "call-a", "call-b" })
            File.WriteAllText(Path.Combine(tray, name + ".txt"), "notes of " + name);
        foreach (var (name, keep) in new[] { ("call-a", false), ("call-b", true) })
        {
            New("Import From Tray");
            app.Run("row " + name);
            app.Run("row \"Customer Letter\"");
            Next();
            app.Run("type 7 " + name);
            // The switch at [5] is on by default and deletes the tray file after filing; toggling
            // it off keeps the file.
            Assert.Contains("[5] switch: on", Next());
            if (keep)
                app.Run("toggle 5");
            Assert.Contains("Document Filed", Next("File"));
            Assert.Contains("Subject " + name, app.Run("answer Ok"));
            Assert.Equal(keep, File.Exists(Path.Combine(tray, name + ".txt")));
        }
        Assert.Equal(2, (await Held(t => t.Contains("Subject call-"))).Count(h => h.Size == 15));
    }

    [Fact]
    public async Task ImportMultipleFilesEachPhotoAndCancellingStopsTheFilesNotYetSent()
    {
        OpenFolder();
        New("Import Multiple");
        app.Run("photos " + Picture("p1.jpg") + " " + Picture("p2.jpg"));
        app.Run("row \"Scanned Page\"");
        Assert.Contains("Document(s) Filed", Next());
        string list = app.Run("answer Ok");
        Assert.Contains("row: p1.jpg Description Scan", list);
        Assert.Contains("row: p2.jpg Description Scan", list);

        New("Import Multiple");
        app.Run("photos " + Picture("q1.jpg") + " " + Picture("q2.jpg") + " " + Picture("q3.jpg"));
        app.Run("row \"Scanned Page\"");
        // The flag makes the overlay be tapped once, at the first message for file 2 of 3, even
        // though later messages start the same way.
        bool tapped = false;
        var overlay = WatchOverlay((message, view) =>
        {
            if (!tapped && message.StartsWith("On file 2 of 3"))
            {
                tapped = true;
                TapOut(view);
            }
        });
        Assert.Contains("Document(s) NOT Filed", Next());
        // File 1 finished uploading before the tap, so only q1 is stored, and the tap stopped
        // files 2 and 3.
        Assert.Contains(overlay, m => m.StartsWith("On file 1 of 3") && m.EndsWith("Uploading 100%"));
        Assert.Equal(["q1.jpg Description Scan"], (await Held(t => t.StartsWith("q"))).Select(h => h.Title));
    }
}
