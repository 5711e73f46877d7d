// Stand-in for the XNA Framework 3.1 media namespace: PlayingState names it in a using directive
// and calls nothing in it, so this type only makes the namespace exist.
namespace Microsoft.Xna.Framework.Media {
    public static class MediaPlayer {
    }
}
