using System.Text.RegularExpressions;
using Plugin.Settings;

namespace MobileApp.Tests;

[Collection("App")]
public class CabinetFolderJobTests : IAsyncLifetime
{
	readonly AppDriver app = new();

	public Task InitializeAsync() => app.InitializeAsync();

	public Task DisposeAsync()
	{
		// The repository and folder list settings go back to what an unset store gives.
		var store = CrossSettings.Current;
		store.AddOrUpdateValue("RECORDSLastRepID", 1);
		store.AddOrUpdateValue("RECORDS1SortIndexID", 1);
		store.AddOrUpdateValue("RECORDS1ReferenceIndexID", 2);
		store.AddOrUpdateValue("SearchTypeForFolderList", "cmd:like:contains:");
		store.AddOrUpdateValue("PageSizeForFolderList", 50);
		store.AddOrUpdateValue("SortDirectionForFolderList", "Ascending");
		return app.DisposeAsync();
	}

	/// <summary>The number shown for <paramref name="item"/> within the list row that shows <paramref name="row"/>.</summary>
	static string In(string screen, string row, string item)
	{
		var lines = screen.Split('\n');
		int i = Array.FindIndex(lines, l => l.Contains("row: " + row));
		for (i++; i > 0 && i < lines.Length && !lines[i].Contains("row:"); i++)
			if (lines[i].Contains(item))
				return Regex.Match(lines[i], @"\[(\d+)\]").Groups[1].Value;
		throw new Xunit.Sdk.XunitException($"no {item} in row {row}:\n{screen}");
	}

	static int Rows(string screen) => Regex.Matches(screen, @"\] row: ").Count;

	string OpenClients(string user = "alice", string password = "alice123")
	{
		app.Start();
		app.SignIn(user, password);
		return app.Run("row Clients");
	}

	[Fact]
	public void CabinetsOfTheChosenRepositoryFilteredWithInformationAndTheRepositoryRemembered()
	{
		app.Start();
		string screen = app.SignIn();
		Assert.Contains("row: Projects", screen);
		screen = app.Run("pick 3 Archive");
		Assert.Contains("row: Invoices 2019", screen);
		Assert.DoesNotContain("row: Clients", screen);

		app.Start();
		screen = app.SignIn();
		Assert.Contains("picker: Archive", screen);
		screen = app.Run("pick 3 \"Head Office\"");
		app.Run("type \"Name Contains\" PROJ");
		screen = app.Run("tap search.png");
		Assert.Equal(1, Rows(screen));
		screen = app.Run("tap " + In(screen, "Projects", "info.png"));
		Assert.Contains("Cabinet Information", screen);
		Assert.Contains("Name: | Projects", screen);
		Assert.Contains("Repository: | Head Office", screen);
	}

	[Fact]
	public void FoldersSearchedSortedPagedAndRefreshedWithTheirSettings()
	{
		string screen = OpenClients();
		Assert.Equal(25, Rows(screen));
		app.Run("type 5 co");
		screen = app.Run("enter 5");
		Assert.Equal(2, Rows(screen));
		Assert.Contains("row: Falcon Retail", screen);
		app.Run("tap Clear");

		app.Run("toolbar Settings");
		app.Run("pick 3 \"Account Number\"");
		app.Run("pick 5 Region");
		app.Run("pick 7 \"Starts With\"");
		app.Run("pick 11 Descending");
		app.Run("type 9 abc");
		Assert.Contains("Page size is not valid.", app.Run("tap Back"));
		app.Run("answer Ok");
		app.Run("type 9 10");
		screen = app.Run("tap Back");
		Assert.Contains("placeholder \"Folder Index Starts With\"", screen);
		Assert.Equal(10, Rows(screen));
		Assert.Contains("[7] row: 1088 | South", screen);

		Assert.Equal(20, Rows(app.Run("more")));
		Assert.Equal(25, Rows(app.Run("more")));
		app.Run("row 7");
		app.Run("back");
		screen = app.Run("refresh");
		Assert.Equal(10, Rows(screen));
		Assert.DoesNotContain("(refreshing)", screen);
		Assert.Contains("picker: Descending", app.Run("toolbar Settings"));
	}

	[Fact]
	public void FolderInformationTabsShowTheFolderAsked()
	{
		string screen = OpenClients();
		screen = app.Run("tap " + In(screen, "Acme Corporation", "info.png"));
		Assert.Contains("Client Name: | Acme Corporation", screen);
		Assert.Contains("Document Count: | 4", app.Run("swipe left"));
		Assert.Contains("Credit hold", app.Run("swipe left"));
		Assert.Contains("Credit limit raised", app.Run("swipe left"));

		screen = app.Run("back");
		screen = app.Run("tap " + In(screen, "Baxter & Sons", "info.png"));
		Assert.Contains("Client Name: | Baxter & Sons", screen);
		Assert.Contains("Document Count: | 2", app.Run("swipe left"));
		screen = app.Run("swipe left");
		Assert.Contains("New contact", screen);
		Assert.DoesNotContain("Credit hold", screen);
		Assert.DoesNotContain("Credit limit raised", app.Run("swipe left"));
	}

	[Fact]
	public void FolderNotesAddedEditedAndDeletedAndABlankSubjectRefused()
	{
		string screen = OpenClients();
		string info = In(screen, "Baxter & Sons", "info.png");
		app.Run("tap " + info);
		app.Run("swipe left");
		app.Run("swipe left");
		app.Run("tap \"New Note\"");
		app.Run("type 8 Call back about the invoice.");
		Assert.Contains("The subject cannot be blank.", app.Run("tap Save"));
		app.Run("answer Ok");
		app.Run("type 4 Follow up");
		Assert.Contains("Subject: | Follow up |", app.Run("tap Save"));
		app.Run("row 7");
		app.Run("type 5 Follow up done");
		app.Run("tap Save");
		app.Run("row 6");
		app.Run("tap Delete");
		app.Run("answer Yes");

		app.Run("back");
		app.Run("tap " + info);
		app.Run("swipe left");
		screen = app.Run("swipe left");
		Assert.Contains("Subject: | Follow up done |", screen);
		Assert.DoesNotContain("New contact", screen);
	}

	[Fact]
	public void NewFolderWithEveryIndexTypeCheckedSavedAndListed()
	{
		OpenClients();
		app.Run("tap New");
		Assert.Contains("at least one index with a value", app.Run("tap Save"));
		app.Run("answer Ok");
		app.Run("type 6 Zenith Partners");
		app.Run("type 8 12x");
		app.Run("type 10 2500.50");
		app.Run("type 12 4.25");
		app.Run("pick 17 West");
		app.Run("tap 15");
		app.Run("answer 2021-03-04");
		app.Run("tap 20");
		app.Run("row Finance");
		Assert.Contains("'*Account Number' value is not a proper numeric format", app.Run("tap Save"));
		app.Run("answer Ok");
		app.Run("type 8 1099");
		Assert.Contains("Folder Created", app.Run("tap Save"));
		string screen = app.Run("answer Ok");
		Assert.Contains("[7] row: Zenith Partners | 1099", screen);

		screen = app.Run("tap " + In(screen, "Zenith Partners", "info.png"));
		Assert.Contains("Credit Limit: | $2,500.50", screen);
		Assert.Contains("Discount Rate: | 4.25", screen);
		Assert.Contains("Client Since: | 3/4/2021", screen);
		Assert.Contains("Region: | West", screen);
		Assert.Contains("Industry: | Finance", screen);
	}

	[Fact]
	public void EditIsCheckedAgainstTheEditRightsOfTheFolderClass()
	{
		// bob may edit Confidential folders but not create them, and may not touch Management Only.
		string screen = OpenClients("bob", "bob123");
		app.Run("tap " + In(screen, "Cedar Logistics", "folder"));
		app.Run("answer Edit");
		app.Run("type 6 Cedar Logistics Ltd");
		Assert.Contains("Folder updated", app.Run("tap Save"));
		screen = app.Run("answer Ok");
		Assert.Contains("row: Cedar Logistics Ltd | 1045", screen);

		app.Run("tap " + In(screen, "Evergreen Clinic", "folder"));
		Assert.Contains("You do not have edit rights for this folder security class.", app.Run("answer Edit"));
	}

	[Fact]
	public void TabletShowsCabinetAndFolderInformationBesideTheList()
	{
		app.Start(tablet: true);
		string screen = app.SignIn();
		screen = app.Run("tap " + In(screen, "Projects", "info.png"));
		Assert.Contains("Name: | Projects", screen[screen.IndexOf("split view: detail")..]);
		screen = app.Run("row Clients");
		screen = app.Run("tap " + In(screen, "Acme Corporation", "info.png"));
		screen = app.Run("tap " + In(screen, "Baxter & Sons", "info.png"));
		Assert.Contains("Client Name: | Baxter & Sons", screen[screen.IndexOf("split view: detail")..]);
		screen = app.Run("swipe left");
		Assert.Contains("Document Count: | 2", screen[screen.IndexOf("split view: detail")..]);
	}
}
