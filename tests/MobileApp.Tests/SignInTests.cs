namespace MobileApp.Tests;

[Collection("App")]
public class SignInTests : IAsyncLifetime
{
	readonly AppDriver app = new();

	public Task InitializeAsync() => app.InitializeAsync();
	public Task DisposeAsync() => app.DisposeAsync();

	[Fact]
	public void StartShowsSignInAndAGoodSignInLandsOnCabinets()
	{
		Assert.Contains("Login", app.Start());
		string screen = app.SignIn();
		Assert.Contains("Clients", screen);
	}
}
