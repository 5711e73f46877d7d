/*
 * Comparers that sort game components by ascending UpdateOrder or DrawOrder; GameState uses them
 * to order its child lists before updating and drawing them.
 */
using System;
using System.Collections.Generic;

using Microsoft.Xna.Framework;

namespace WasabiGameFramework.GameStates {
    internal class UpdateOrderComparer : IComparer<GameComponent> {
        public int Compare(GameComponent x, GameComponent y) {
            return x.UpdateOrder.CompareTo(y.UpdateOrder);
        }
    }

    internal class DrawOrderComparer : IComparer<DrawableGameComponent> {
        public int Compare(DrawableGameComponent x, DrawableGameComponent y) {
            return x.DrawOrder.CompareTo(y.DrawOrder);
        }
    }
}
