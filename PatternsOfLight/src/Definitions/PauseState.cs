/*
 * Five pause states; None, the first member, is the default value.
 */
namespace PatternsOfLight.Definitions
{
    enum PauseState
    {
        None,
        Pausing,
        Paused,
        Unpausing,
        UnpausingToTitle
    }
}
