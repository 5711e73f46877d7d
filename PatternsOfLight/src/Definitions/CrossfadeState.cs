/*
 * Three crossfade states; None, the first member, is the default value.
 */
namespace PatternsOfLight.Definitions
{
    enum CrossfadeState
    {
        None,
        FadingIn,
        FadingOut
    }
}
