// Stand-in for the XNA Framework 3.1 renderer (no GPU, window or registry package here): it draws no
// pixels. It keeps what a frame draws to the screen (not into a render target), a loaded texture by
// its asset name or a string, with position and colour; while Game.Run runs it prints a frame's
// distinct visible items whenever they differ from those last printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework.Graphics {
    public enum SpriteBlendMode {
        None,
        AlphaBlend
    }

    public enum SpriteSortMode {
        Deferred
    }

    public enum SaveStateMode {
        None
    }

    public enum SurfaceFormat {
        Color
    }

    public enum SpriteEffects {
        None
    }

    [Flags]
    public enum ClearOptions {
        Target = 1,
        DepthBuffer = 2
    }

    public struct Viewport {
        public int Width { get; internal set; }
        public int Height { get; internal set; }

        /// <summary>
        /// The inner 90 % of the viewport.
        /// </summary>
        public Rectangle TitleSafeArea {
            get {
                return new Rectangle(Width / 20, Height / 20, Width * 9 / 10, Height * 9 / 10);
            }
        }
    }

    /// <summary>
    /// One item a frame drew to the screen: "[Name]" for a texture, or the string itself.
    /// </summary>
    internal class DrawnItem {
        public string Text;
        public Vector2 Position;
        public Rectangle? Source;
        public Color Color;

        public bool Visible {
            get {
                return Color.A > 0;
            }
        }
    }

    public class GraphicsDevice {
        private RenderTarget2D renderTarget;
        private string lastPrinted;

        public Viewport Viewport { get; private set; }

        /// <summary>
        /// What the current frame has drawn to the screen so far; after Tick, the last frame.
        /// </summary>
        internal List<DrawnItem> Drawn { get; private set; }

        internal GraphicsDevice(int width, int height) {
            Viewport viewport = new Viewport();
            viewport.Width = width;
            viewport.Height = height;
            Viewport = viewport;
            Drawn = new List<DrawnItem>();
        }

        public void Clear(Color color) {
        }

        public void Clear(ClearOptions options, Color color, float depth, int stencil) {
        }

        public void SetRenderTarget(int renderTargetIndex, RenderTarget2D renderTarget) {
            this.renderTarget = renderTarget;
        }

        internal void BeginFrame() {
            Drawn = new List<DrawnItem>();
        }

        internal void EndFrame() {
            string line = String.Join(" | ", Drawn.Where(i => i.Visible).Select(i => i.Text).Distinct());
            if (Game.Echo && line != lastPrinted) {
                Console.WriteLine(line);
            }
            lastPrinted = line;
        }

        internal void Record(string text, Vector2 position, Rectangle? source, Color color) {
            if (renderTarget == null && !String.IsNullOrEmpty(text)) {
                Drawn.Add(new DrawnItem { Text = text, Position = position, Source = source, Color = color });
            }
        }
    }

    public class Texture2D {
        /// <summary>
        /// The asset's file name without folder; null for a texture made in code.
        /// </summary>
        internal string Name { get; set; }

        public int Width { get; private set; }
        public int Height { get; private set; }

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height) {
            Width = width;
            Height = height;
        }

        public void SetData<T>(T[] data) where T : struct {
        }
    }

    public class RenderTarget2D {
        private Texture2D texture;

        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, int numberLevels, SurfaceFormat format) {
            texture = new Texture2D(graphicsDevice, width, height);
        }

        public Texture2D GetTexture() {
            return texture;
        }
    }

    /// <summary>
    /// Measures text from the descriptor's Size and Spacing: each character is half the size wide
    /// plus the spacing, and a line is four thirds of the size high.
    /// </summary>
    public class SpriteFont {
        private float size;
        private float spacing;

        public int LineSpacing {
            get {
                return (int)Math.Ceiling(size * 4f / 3f);
            }
        }

        internal SpriteFont(float size, float spacing) {
            this.size = size;
            this.spacing = spacing;
        }

        public Vector2 MeasureString(string text) {
            string[] lines = text.Split('\n');
            return new Vector2(lines.Max(l => l.Length) * (size / 2f + spacing), lines.Length * LineSpacing);
        }
    }

    public class SpriteBatch {
        private GraphicsDevice device;

        public SpriteBatch(GraphicsDevice graphicsDevice) {
            device = graphicsDevice;
        }

        public void Begin() {
        }

        public void Begin(SpriteBlendMode blendMode) {
        }

        public void Begin(SpriteBlendMode blendMode, SpriteSortMode sortMode, SaveStateMode stateMode) {
        }

        public void End() {
        }

        private void Record(Texture2D texture, Vector2 position, Rectangle? source, Color color) {
            device.Record(texture.Name == null ? null : "[" + texture.Name + "]", position, source, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Color color) {
            Record(texture, position, null, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) {
            Record(texture, new Vector2(destinationRectangle.X, destinationRectangle.Y), null, color);
        }

        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation,
                         Vector2 origin, float scale, SpriteEffects effects, float layerDepth) {
            Record(texture, position, sourceRectangle, color);
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color,
                         float rotation, Vector2 origin, SpriteEffects effects, float layerDepth) {
            Record(texture, new Vector2(destinationRectangle.X, destinationRectangle.Y), sourceRectangle, color);
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color) {
            device.Record(text, position, null, color);
        }
    }
}
