namespace PatternsOfLight.Services
{
    /// <summary>
    /// The game's state mediator type for GameState; nothing calls a member of it.
    /// </summary>
    interface IPolGameStateMediator
    {
    }
}
