using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PatternsOfLight.Definitions;

namespace PatternsOfLight.Services
{
    /// <summary>
    /// What the game objects ask of the screen that owns them.
    /// </summary>
    interface IPolGameMessageProcessor
    {
        int GetCurrentLevel();
        Texture2D GetColorButtonTexture(Color color);
        Texture2D GetPositionStickTexture(CrystalPosition position);
        void SpawnErrorBurst(Vector2 position, Color color);
    }
}
