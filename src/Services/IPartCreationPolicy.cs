namespace IxbeLio.Services
{
    /// <summary>
    /// Marks the class that decides whether new parts may be created before and after login. App
    /// implements it with its static CanCreateNewPreLoginPart and CanCreateNewPostLoginPart.
    /// </summary>
    public interface IPartCreationPolicy
    {
    }
}
