namespace Pelvotra.M1.Win.Client
{
    /// <summary>
    /// The search window's data context. Its grid binds to the window's own reportResultView resource, so the
    /// window reads no member of it.
    /// </summary>
    public class GenSearchViewModel
    {
    }
}
