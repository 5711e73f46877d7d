/*
 * Four states of the credits display; None, being first, is the default.
 */
namespace PatternsOfLight.Definitions
{
    enum CreditState
    {
        None,
        FadingFromNothing,
        Fading,
        Holding
    }
}
