/*
 * Fifteen states covering the fading steps of the opening, title, game-over and endgame screens;
 * None, being first, is the default.
 */
namespace PatternsOfLight.Definitions
{
    enum LogoState
    {
        None,
        BlackToBrown,
        WasabiFadingIn,
        WasabiFadingOut,
        BrownToBlack,
        TitleFadingIn,
        TitleVisible,
        TitleFadingOut,
        GameOverFadingIn,
        GameOver,
        GameOverFadingOut,
        GameOverFadingToTitle,
        EndgameFadingIn,
        EndgameVisible,
        EndgameFadingToTitle
    }
}
