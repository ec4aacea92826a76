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
	readonly string pictures = Directory.CreateTempSubdirectory("issue12").FullName;

	public Task InitializeAsync() => app.InitializeAsync();
	public Task DisposeAsync() => app.DisposeAsync();

	string Picture(string name, int size = 900)
	{
		string path = Path.Combine(pictures, name);
		File.WriteAllBytes(path, [0xFF, 0xD8, .. Enumerable.Repeat((byte)7, size), 0xFF, 0xD9]);
		return path;
	}

	/// <summary>Signs in and opens Clients, Acme Corporation.</summary>
	void OpenFolder()
	{
		app.Start();
		app.SignIn();
		app.Run("tap Clients");
		app.Run("tap \"Acme Corporation\"");
	}

	string New(string choice)
	{
		app.Run("tap New");
		return app.Run("answer " + choice);
	}

	string Next(string button = "Next") => Log(app.Run("tap " + button));
	static string Log(string s) { File.AppendAllText("/tmp/issue12/testlog", s + "\n-----\n"); return s; }

	/// <summary>Every message the wizard's overlay shows from now on; onMessage may tap the overlay.</summary>
	List<string> WatchOverlay(Action<string, TapOutView> onMessage = null)
	{
		var seen = new List<string>();
		app.Phone.OnMainThread(() =>
		{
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

	static void TapOut(TapOutView view) => view.Content.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view.Content);

	/// <summary>What the server holds for the documents of Acme Corporation with this title.</summary>
	static async Task<List<(string Title, long Size, string Tab, string[] Keywords)>> Held(Func<string, bool> title)
	{
		var cls = new clsDocument();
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
		Assert.Contains("[7] picker: Confidential (3 items) (disabled)", specs);
		Assert.Contains("[9] picker: Keep 7 years (3 items) (disabled)", specs);
		Assert.StartsWith("that picker is disabled", app.Run("pick 7 \"Non Sensitive\""));
		Next();
		app.Run("type 5 4711");
		Assert.Contains("required segments missing a value", Next());
		app.Run("answer Ok");
		app.Run("pick 7 Contoso");
		string confirm = Next();
		Assert.Contains("\"Invoice 4711 Supplier Contoso\"", confirm);
		Assert.Contains("Head Office | Clients | Acme Corporation | Invoices", confirm);
		app.Run("type keyword1 acme; invoice");
		Assert.Contains("Document Filed", Next("File"));
		Assert.Contains("row: Invoice 4711 Supplier Contoso", app.Run("answer Ok"));
		var held = Assert.Single(await Held(t => t == "Invoice 4711 Supplier Contoso"));
		Assert.Equal("Invoices", held.Tab);
		Assert.Equal(["acme", "invoice"], held.Keywords);
	}

	[Fact]
	public async Task ImportAndTakePhotoUploadThePictureWithProgressAndKeywords()
	{
		OpenFolder();
		foreach (var (choice, file) in new[] { ("Import", "receipt.jpg"), ("Take Photo", "site.jpg") })
		{
			app.Run("picture " + Picture(file, 200_000));
			New(choice);
			app.Run("row \"Scanned Page\"");
			Assert.Contains(choice == "Import" ? "entry: \"receipt\"" : "entry: \"Cabinet_", Next());
			app.Run("type 7 Signed page");
			Next();
			app.Run("type keyword1 signed; " + file);
			var overlay = WatchOverlay();
			Assert.Contains("Document Filed", Next("File"));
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
}
