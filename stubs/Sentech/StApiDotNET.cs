// Stand-in for the Sentech camera SDK (Sentech.StApiDotNET), which cannot be had here: only the
// members the program calls.
namespace Sentech.StApiDotNET
{
    /// <summary>An image grabbed by the camera.</summary>
    public interface IStImage
    {
        uint ImageWidth { get; }
        uint ImageHeight { get; }
    }
}
