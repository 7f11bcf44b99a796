/*
 * Lists the updater's progress states and whether an offered update is absent, optional or
 * required.
 */
namespace CallersBane.Client.Expansion.Updates
{
    public enum UpdateState
    {
        Idle,
        Checking,
        UpToDate,
        Available,
        Unavailable,
        Downloading,
        Installing,
        Ready,
        Failed,
        Cancelled,
    }

    public enum UpdateKind
    {
        None,
        Optional,
        Required,
    }
}
