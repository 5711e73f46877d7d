// Stand-in for the XNA Framework 3.1 game loop (no registry serves XNA 3.1): Game, its services and
// components, and the host that feeds it. A frame is a fixed step of 1/60 s; Tick() runs one, Run()
// runs them at real-time pace and reads the host's lines from standard input, one a frame.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading;

using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework {
    public interface IGameComponent {
        void Initialize();
    }

    public class GameComponent : IGameComponent {
        private int updateOrder;

        public Game Game { get; private set; }
        public bool Enabled { get; set; }

        public int UpdateOrder {
            get {
                return updateOrder;
            }
            set {
                updateOrder = value;
                if (UpdateOrderChanged != null) {
                    UpdateOrderChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler UpdateOrderChanged;

        public GameComponent(Game game) {
            Game = game;
            Enabled = true;
        }

        public virtual void Initialize() {
        }

        public virtual void Update(GameTime gameTime) {
        }
    }

    public class DrawableGameComponent : GameComponent {
        private int drawOrder;

        public bool Visible { get; set; }

        public GraphicsDevice GraphicsDevice {
            get {
                return Game.GraphicsDevice;
            }
        }

        public int DrawOrder {
            get {
                return drawOrder;
            }
            set {
                drawOrder = value;
                if (DrawOrderChanged != null) {
                    DrawOrderChanged(this, EventArgs.Empty);
                }
            }
        }

        public event EventHandler DrawOrderChanged;

        public DrawableGameComponent(Game game)
            : base(game) {
            Visible = true;
        }

        public override void Initialize() {
            base.Initialize();
            LoadContent();
        }

        protected virtual void LoadContent() {
        }

        public virtual void Draw(GameTime gameTime) {
        }
    }

    public class GameComponentCollectionEventArgs : EventArgs {
        public IGameComponent GameComponent { get; private set; }

        public GameComponentCollectionEventArgs(IGameComponent gameComponent) {
            GameComponent = gameComponent;
        }
    }

    public class GameComponentCollection : Collection<IGameComponent> {
        public event EventHandler<GameComponentCollectionEventArgs> ComponentAdded;
        public event EventHandler<GameComponentCollectionEventArgs> ComponentRemoved;

        /// <summary>
        /// A component that is already in the collection is accepted again in this stub, and it is
        /// then updated and drawn twice each frame; XNA throws an ArgumentException instead.
        /// </summary>
        protected override void InsertItem(int index, IGameComponent item) {
            base.InsertItem(index, item);
            if (ComponentAdded != null) {
                ComponentAdded(this, new GameComponentCollectionEventArgs(item));
            }
        }

        protected override void RemoveItem(int index) {
            IGameComponent item = this[index];
            base.RemoveItem(index);
            if (ComponentRemoved != null) {
                ComponentRemoved(this, new GameComponentCollectionEventArgs(item));
            }
        }
    }

    public class GameServiceContainer : IServiceProvider {
        private Dictionary<Type, object> services = new Dictionary<Type, object>();

        public void AddService(Type type, object provider) {
            services.Add(type, provider);
        }

        public object GetService(Type type) {
            object provider;
            services.TryGetValue(type, out provider);
            return provider;
        }
    }

    public class GraphicsDeviceManager {
        public int PreferredBackBufferWidth { get; set; }
        public int PreferredBackBufferHeight { get; set; }

        public GraphicsDeviceManager(Game game) {
            PreferredBackBufferWidth = 800;
            PreferredBackBufferHeight = 600;
            game.GraphicsDeviceManager = this;
        }
    }

    public class Game : IDisposable {
        private static readonly TimeSpan FrameTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        private ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private bool initialized;
        private bool exitRequested;
        private TimeSpan totalGameTime;

        internal GraphicsDeviceManager GraphicsDeviceManager { get; set; }

        /// <summary>
        /// True while Run runs: frames, cues and message boxes are then printed to standard output.
        /// </summary>
        internal static bool Echo { get; set; }

        public GameServiceContainer Services { get; private set; }
        public GameComponentCollection Components { get; private set; }
        public ContentManager Content { get; set; }
        public GraphicsDevice GraphicsDevice { get; private set; }
        public bool IsActive { get; private set; }

        public Game() {
            Services = new GameServiceContainer();
            Components = new GameComponentCollection();
            Content = new ContentManager(Services);
            IsActive = true;
            // Unlike XNA, creating a Game here clears the static state that an earlier Game left
            // behind, so the new one starts with nobody signed in, trial mode on and no cue
            // recorded.
            GamePad.Reset();
            Guide.Reset();
            SignedInGamer.SignOutAll();
            Cue.Played.Clear();
        }

        protected virtual void Initialize() {
            // Components are initialized from a copy taken at this point, so a component added
            // later is never initialized in this stub; XNA initializes a component added after
            // this point as soon as it is added.
            foreach (IGameComponent component in Components.ToList()) {
                component.Initialize();
            }
            LoadContent();
        }

        protected virtual void LoadContent() {
        }

        protected virtual void Update(GameTime gameTime) {
            foreach (GameComponent component in Components.OfType<GameComponent>().OrderBy(c => c.UpdateOrder).ToList()) {
                if (component.Enabled) {
                    component.Update(gameTime);
                }
            }
        }

        protected virtual void Draw(GameTime gameTime) {
            foreach (DrawableGameComponent component in Components.OfType<DrawableGameComponent>().OrderBy(c => c.DrawOrder).ToList()) {
                if (component.Visible) {
                    component.Draw(gameTime);
                }
            }
        }

        public void Exit() {
            exitRequested = true;
        }

        internal bool ExitRequested {
            get {
                return exitRequested;
            }
        }

        /// <summary>
        /// Queues one line of the host's input (see HostLine); each frame takes at most one.
        /// </summary>
        internal void Input(string line) {
            lines.Enqueue(line);
        }

        /// <summary>
        /// Runs one frame: takes the next input line, then Update and Draw.
        /// </summary>
        public void Tick() {
            if (!initialized) {
                initialized = true;
                GraphicsDeviceManager manager = GraphicsDeviceManager ?? new GraphicsDeviceManager(this);
                GraphicsDevice = new GraphicsDevice(manager.PreferredBackBufferWidth, manager.PreferredBackBufferHeight);
                Initialize();
            }
            string line;
            GamePad.BeginFrame();
            if (lines.TryDequeue(out line)) {
                HostLine(line);
            }
            totalGameTime += FrameTime;
            GameTime gameTime = new GameTime(totalGameTime, FrameTime);
            Update(gameTime);
            GraphicsDevice.BeginFrame();
            Draw(gameTime);
            GraphicsDevice.EndFrame();
        }

        /// <summary>
        /// Pad-One buttons (A B X Y Start Back, Left Right Up Down on the D-pad) are down for this
        /// frame only; unplug/plug, inactive/active and guide are the host's events, and a number
        /// answers the open message box.
        /// </summary>
        private void HostLine(string line) {
            foreach (string word in line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries)) {
                int answer;
                switch (word.ToLowerInvariant()) {
                    case "unplug":
                        GamePad.Connect(PlayerIndex.One, false);
                        break;
                    case "plug":
                        GamePad.Connect(PlayerIndex.One, true);
                        break;
                    case "inactive":
                        IsActive = false;
                        break;
                    case "active":
                        IsActive = true;
                        break;
                    case "guide":
                        Guide.ToggleGuide();
                        break;
                    default:
                        if (Int32.TryParse(word, out answer)) {
                            Guide.Answer(answer);
                        } else {
                            GamePad.Press(PlayerIndex.One, word);
                        }
                        break;
                }
            }
        }

        public void Run() {
            Echo = true;
            Thread reader = new Thread(() => {
                string line;
                while ((line = Console.ReadLine()) != null) {
                    Input(line);
                }
            });
            reader.IsBackground = true;
            reader.Start();

            Stopwatch clock = Stopwatch.StartNew();
            long frames = 0;
            while (!exitRequested) {
                Tick();
                frames++;
                TimeSpan ahead = TimeSpan.FromTicks(FrameTime.Ticks * frames) - clock.Elapsed;
                if (ahead > TimeSpan.Zero) {
                    Thread.Sleep(ahead);
                }
            }
            Echo = false;
        }

        /// <summary>
        /// Does nothing in this stub; XNA's Game disposes each of its components that implements
        /// IDisposable.
        /// </summary>
        public void Dispose() {
        }
    }
}
