namespace IxbeLio.Services
{
    /// <summary>
    /// The client App.YogaClient holds once a user is signed in; post-login parts need one.
    /// </summary>
    public interface ITormeVikClient
    {
    }
}
