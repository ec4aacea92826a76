/*
 * Lists five app sections, valued zero through four in declared order.
 */
namespace IxbeLio.Common
{
    public enum IxbeLioPages
    {
        Cabinet,
        Search,
        Workflow,
        Share,
        Favorites
    }
}
