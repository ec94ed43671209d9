// Stand-in for TrackIRUnity: only the namespace is imported by the game; no head tracker is present headless.
namespace TrackIRUnity
{
    /// <summary>The TrackIR connection (namespace placeholder; nothing calls it).</summary>
    public class TrackIRClient { }
}
