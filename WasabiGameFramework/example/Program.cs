/*
 * Builds a three-item menu inside a game state, prints the chosen commands and spinner values to
 * the console, and quits the game when the menu reports an escape. Main puts this state on a bare
 * Game: the state is added to the game's components and started before Run. Each frame, the state
 * first updates its own child components, including the pad reader, and then updates the menu. It
 * draws the menu with its own sprite batch.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using WasabiGameFramework.GameStates;
using WasabiGameFramework.Input;
using WasabiGameFramework.UserInterface;

namespace WasabiGameFramework.Example {
    /// <summary>
    /// A menu screen on pad One: Up / Down select, Left / Right step the spinner, A chooses and
    /// Back ends the program.
    /// </summary>
    public class MenuState : GameState<object, object> {
        private Menu menu;
        private SpriteBatch spriteBatch;
        private SpriteFont font;

        public MenuState(Game game)
            : base(game) {
            InputMonitor inputMonitor = new InputMonitor(game, PlayerIndex.One);
            Components.Add(inputMonitor);

            MenuItemSpinner volume = new MenuItemSpinner("Volume", 0, 5, 3);
            volume.ValueChanged += (sender, args) => Console.WriteLine("value " + args.Value);

            menu = new Menu();
            menu.InputMonitor = inputMonitor;
            menu.AddMenuItem(new MenuItem("Play", "play"));
            menu.AddMenuItem(volume);
            menu.AddMenuItem(new MenuItem("Credits", "credits"));
            menu.MenuItemChoosen += (sender, args) => Console.WriteLine("chosen " + args.Command);
            // Exit only asks the game loop to stop, so the escape is logged first and the frame
            // still finishes.
            menu.MenuEscapeAttempted += (sender, args) => {
                Console.WriteLine("escape");
                Game.Exit();
            };
        }

        protected override void LoadContent() {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            // Goes through the game's content manager, so the root directory that Main sets to
            // "Content" applies to this font.
            font = Game.Content.Load<SpriteFont>("Menu");
        }

        public override void Update(GameTime gameTime) {
            // The input monitor is a child, so it has read the pad before the menu asks it.
            base.Update(gameTime);
            menu.Update(gameTime);
        }

        public override void Draw(GameTime gameTime) {
            // The menu gets its own Begin/End batch after base.Draw, anchored at (400, 200).
            base.Draw(gameTime);
            spriteBatch.Begin();
            menu.RenderMenu(spriteBatch, font, new Vector2(400, 200));
            spriteBatch.End();
        }
    }

    public static class Program {
        public static void Main(string[] args) {
            // Run returns once the menu's escape has called Exit, and the using block then
            // disposes the game.
            using (Game game = new Game()) {
                game.Content.RootDirectory = "Content";
                MenuState menuState = new MenuState(game);
                game.Components.Add(menuState);
                // Start comes after the state is added and before Run, so the menu is live from
                // the first frame.
                menuState.Start();
                game.Run();
            }
        }
    }
}
