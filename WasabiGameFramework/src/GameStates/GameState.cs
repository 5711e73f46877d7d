/*
 * A game state is a drawable component that owns its own collection of child components and drives
 * them itself. Update sorts the children by UpdateOrder and updates the enabled ones, and Draw
 * sorts the drawable children by DrawOrder and draws the visible ones. Adding a child or changing
 * a child's order sets dirty flags, so the sort happens lazily on the next Update or Draw. Start,
 * Stop, Pause and Resume set the state's own Enabled and Visible flags together with the State
 * value. The messaging, mediator and audio services are looked up in Initialize, so their
 * properties are null before then.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;
using WasabiGameFramework.Interfaces;

namespace WasabiGameFramework.GameStates {
    /// <summary>
    /// Lifecycle value exposed through State; Start, Stop, Pause and Resume set it, and
    /// ResumeOrRestart and PauseForGuide branch on it.
    /// </summary>
    public enum GameStateState {
        Running,
        Paused,
        Stopped
    }

    public class GameState<MessageProcessorT, GameStateMediatorT> : DrawableGameComponent
        where MessageProcessorT : class
        where GameStateMediatorT : class {

        private GameComponentCollection components;
        public GameComponentCollection Components {
            get {
                return components;
            }
        }

        /// <summary>
        /// Every added child goes into updateableComponents, and DrawableGameComponent children
        /// also go into drawableComponents, so the two lists overlap.
        /// </summary>
        private List<GameComponent> updateableComponents;
        private List<DrawableGameComponent> drawableComponents;

        private MessageProcessorT gameMessageProcessor;
        public MessageProcessorT GameMessageProcessor {
            get {
                return gameMessageProcessor;
            }
        }

        private GameStateMediatorT gameStateMediator;
        public GameStateMediatorT GameStateMediator {
            get {
                return gameStateMediator;
            }
        }

        private IAudioBridge audioBridge;
        public IAudioBridge AudioBridge {
            get {
                return audioBridge;
            }
        }

        /// <summary>
        /// hasBeenInitialized decides whether a newly added child is initialized at once or left
        /// for Initialize; the dirty flags ask for a re-sort before the next pass.
        /// </summary>
        private bool hasBeenInitialized;
        private bool updateOrderDirty;
        private bool drawOrderDirty;

        private bool pausedForGuide;
        public bool IsPausedForGuide {
            get {
                return pausedForGuide;
            }
        }

        private GameStateState state;
        public GameStateState State {
            get {
                return state;
            }
        }

        /// <summary>
        /// Seconds of game time added up in Update; at 60 updates per second each call adds about
        /// 0.0167.
        /// </summary>
        private float activeClock;
        public float ActiveClock {
            get {
                return activeClock;
            }
        }


        public GameState(Game game)
            : base(game) {

            this.components = new GameComponentCollection();
            this.updateableComponents = new List<GameComponent>();
            this.drawableComponents = new List<DrawableGameComponent>();
            this.components.ComponentAdded += new EventHandler<GameComponentCollectionEventArgs>(this.components_ComponentAdded);
            this.components.ComponentRemoved += new EventHandler<GameComponentCollectionEventArgs>(this.components_ComponentRemoved);

            // A new state starts stopped, hidden and disabled, and stays that way until Start is
            // called.
            this.state = GameStateState.Stopped;
            this.Visible = false;
            this.Enabled = false;
        }

        private void components_ComponentRemoved(object sender, GameComponentCollectionEventArgs e) {
            // Removing an item keeps the remaining order, so no re-sort is flagged; unsubscribing
            // stops the removed child from marking the lists dirty later.
            this.updateableComponents.Remove((e.GameComponent as GameComponent));
            if (e.GameComponent is DrawableGameComponent) {
                this.drawableComponents.Remove((e.GameComponent as DrawableGameComponent));
            }
            ((GameComponent)e.GameComponent).UpdateOrderChanged -= new EventHandler(this.GameComponent_UpdateOrderChanged);
            if (e.GameComponent is DrawableGameComponent) {
                (e.GameComponent as DrawableGameComponent).DrawOrderChanged -= new EventHandler(this.GameComponent_DrawOrderChanged);
            }
        }

        private void components_ComponentAdded(object sender, GameComponentCollectionEventArgs e) {
            // Children added after Initialize are initialized here at once; children added earlier
            // are initialized by the loop in Initialize instead.
            if (this.hasBeenInitialized) {
                e.GameComponent.Initialize();
            }
            this.updateableComponents.Add((e.GameComponent as GameComponent));
            if (e.GameComponent is DrawableGameComponent) {
                this.drawableComponents.Add((e.GameComponent as DrawableGameComponent));
            }
            ((GameComponent)e.GameComponent).UpdateOrderChanged += new EventHandler(this.GameComponent_UpdateOrderChanged);
            if (e.GameComponent is DrawableGameComponent) {
                (e.GameComponent as DrawableGameComponent).DrawOrderChanged += new EventHandler(this.GameComponent_DrawOrderChanged);
            }
            this.updateOrderDirty = true;
            if (e.GameComponent is DrawableGameComponent) {
                this.drawOrderDirty = true;
            }
        }

        private void GameComponent_UpdateOrderChanged(object sender, EventArgs e) {
            this.updateOrderDirty = true;
        }

        private void GameComponent_DrawOrderChanged(object sender, EventArgs e) {
            this.drawOrderDirty = true;
        }

        /// <summary>
        /// Reaches every child, drawable or not, because all children are in updateableComponents.
        /// </summary>
        protected void SetEnabledForAllChildren(bool enabled) {
            foreach (GameComponent component in updateableComponents) {
                component.Enabled = enabled;
            }
        }

        /// <summary>
        /// Only drawable children have Visible, so only drawableComponents is walked.
        /// </summary>
        protected void SetVisibleForAllChildren(bool visible) {
            foreach (DrawableGameComponent component in drawableComponents) {
                component.Visible = visible;
            }
        }

        public override void Initialize() {
            // The as casts give null when a service is not registered or has another type. The
            // services are fetched before base.Initialize, which in XNA calls LoadContent, so
            // content loading can already use them.
            this.gameMessageProcessor = this.Game.Services.GetService(typeof(MessageProcessorT)) as MessageProcessorT;
            this.gameStateMediator = this.Game.Services.GetService(typeof(GameStateMediatorT)) as GameStateMediatorT;
            this.audioBridge = this.Game.Services.GetService(typeof(IAudioBridge)) as IAudioBridge;

            base.Initialize();

            foreach (IGameComponent component in components) {
                component.Initialize();
            }
            this.hasBeenInitialized = true;
        }

        public override void Update(GameTime gameTime) {
            base.Update(gameTime);
            this.activeClock += (float)gameTime.ElapsedGameTime.TotalSeconds;

            // List.Sort is not stable, so children with equal order values can end up in any
            // relative order.
            if (this.updateOrderDirty) {
                this.updateableComponents.Sort(new UpdateOrderComparer());
                this.updateOrderDirty = false;
            }
            // The children are not in the Game's component list, so this loop alone updates them
            // and skips the disabled ones.
            foreach (GameComponent component in this.updateableComponents) {
                if (component.Enabled) {
                    component.Update(gameTime);
                }
            }
        }

        public override void Draw(GameTime gameTime) {
            base.Draw(gameTime);

            if (this.drawOrderDirty) {
                this.drawableComponents.Sort(new DrawOrderComparer());
                this.drawOrderDirty = false;
            }
            foreach (DrawableGameComponent component in this.drawableComponents) {
                if (component.Visible) {
                    component.Draw(gameTime);
                }
            }
        }

        public virtual void Reset() {
            
        }

        public virtual void Start() {
            this.Visible = true;
            this.Enabled = true;
            this.state = GameStateState.Running;
        }

        public virtual void Stop() {
            this.Visible = false;
            this.Enabled = false;
            this.state = GameStateState.Stopped;
        }

        /// <summary>
        /// Pause(false) stops updates but keeps drawing, which is how PauseForGuide uses it;
        /// Pause(true) also hides the state.
        /// </summary>
        public virtual void Pause(bool andHide) {
            this.Enabled = false;
            this.Visible = !andHide;
            this.state = GameStateState.Paused;
        }

        /// <summary>
        /// Resume always leaves the state visible, which undoes either kind of Pause.
        /// </summary>
        public virtual void Resume() {
            this.Enabled = true;
            if (!this.Visible) {
                this.Visible = true;
            }
            this.state = GameStateState.Running;
        }

        public void ResumeOrRestart() {
            // A stopped state is reset and started again, a paused one is resumed, and a running
            // one is left as it is.
            if (this.State == GameStateState.Stopped) {
                this.Reset();
                this.Start();
            } else if (this.state == GameStateState.Paused) {
                this.Resume();
            }
        }

        /// <summary>
        /// The flag lets UnpauseAfterGuide resume only screens paused by this method, not ones
        /// stopped or paused for other reasons.
        /// </summary>
        public void PauseForGuide() {
            // A state that is stopped or already paused is left alone, and its flag is not set.
            if (this.state == GameStateState.Running) {
                this.pausedForGuide = true;
                this.Pause(false);
            }
        }

        public void UnpauseAfterGuide() {
            // The flag is cleared before Resume, so a second call does nothing.
            if (this.pausedForGuide) {
                this.pausedForGuide = false;
                this.Resume();
            }
        }
    }
}
