// Stand-in for the XNA Framework 3.1 core types (no registry serves XNA 3.1): the colour, vector,
// rectangle, curve and timing members that the game and the library call, doing the real math.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.Xna.Framework {
    public enum PlayerIndex {
        One,
        Two,
        Three,
        Four
    }

    /// <summary>
    /// Four bytes, not premultiplied.
    /// </summary>
    public struct Color : IEquatable<Color> {
        public byte R, G, B, A;

        private static byte ToByte(float value) {
            return (byte)Math.Round(Math.Clamp(value, 0f, 1f) * 255f);
        }

        public Color(int r, int g, int b) {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = 255;
        }

        public Color(float r, float g, float b, float a) {
            R = ToByte(r);
            G = ToByte(g);
            B = ToByte(b);
            A = ToByte(a);
        }

        public Color(Color rgb, float alpha) {
            R = rgb.R;
            G = rgb.G;
            B = rgb.B;
            A = ToByte(alpha);
        }

        public Color(Vector4 v)
            : this(v.X, v.Y, v.Z, v.W) {
        }

        public Vector4 ToVector4() {
            return new Vector4(R / 255f, G / 255f, B / 255f, A / 255f);
        }

        public static Color Lerp(Color value1, Color value2, float amount) {
            return new Color(Vector4.Lerp(value1.ToVector4(), value2.ToVector4(), amount));
        }

        public bool Equals(Color other) {
            return R == other.R && G == other.G && B == other.B && A == other.A;
        }

        public override bool Equals(object obj) {
            return obj is Color && Equals((Color)obj);
        }

        public override int GetHashCode() {
            return (R << 24) | (G << 16) | (B << 8) | A;
        }

        public static bool operator ==(Color a, Color b) {
            return a.Equals(b);
        }

        public static bool operator !=(Color a, Color b) {
            return !a.Equals(b);
        }

        public static Color TransparentWhite { get { return new Color(Color.White, 0f); } }
        public static Color TransparentBlack { get { return new Color(Color.Black, 0f); } }
        public static Color White { get { return new Color(255, 255, 255); } }
        public static Color Black { get { return new Color(0, 0, 0); } }
        public static Color Red { get { return new Color(255, 0, 0); } }
        public static Color Lime { get { return new Color(0, 255, 0); } }
        public static Color Blue { get { return new Color(0, 0, 255); } }
        public static Color Yellow { get { return new Color(255, 255, 0); } }
        public static Color CornflowerBlue { get { return new Color(100, 149, 237); } }
        public static Color Teal { get { return new Color(0, 128, 128); } }
        public static Color SlateGray { get { return new Color(112, 128, 144); } }
        public static Color DarkViolet { get { return new Color(148, 0, 211); } }
        public static Color DarkRed { get { return new Color(139, 0, 0); } }
        public static Color OrangeRed { get { return new Color(255, 69, 0); } }
        public static Color DeepSkyBlue { get { return new Color(0, 191, 255); } }
        public static Color DarkSlateGray { get { return new Color(47, 79, 79); } }
        public static Color DarkOrange { get { return new Color(255, 140, 0); } }
    }

    public struct Vector2 {
        public float X, Y;

        public Vector2(float x, float y) {
            X = x;
            Y = y;
        }

        public static Vector2 Zero { get { return new Vector2(0f, 0f); } }

        public static Vector2 operator +(Vector2 a, Vector2 b) {
            return new Vector2(a.X + b.X, a.Y + b.Y);
        }
    }

    public struct Vector4 {
        public float X, Y, Z, W;

        public Vector4(float x, float y, float z, float w) {
            X = x;
            Y = y;
            Z = z;
            W = w;
        }

        internal static Vector4 Lerp(Vector4 a, Vector4 b, float amount) {
            return new Vector4(MathHelper.Lerp(a.X, b.X, amount), MathHelper.Lerp(a.Y, b.Y, amount),
                               MathHelper.Lerp(a.Z, b.Z, amount), MathHelper.Lerp(a.W, b.W, amount));
        }

        public static Vector4 operator *(Vector4 v, float scale) {
            return new Vector4(v.X * scale, v.Y * scale, v.Z * scale, v.W * scale);
        }
    }

    public struct Point {
        public int X, Y;

        public Point(int x, int y) {
            X = x;
            Y = y;
        }
    }

    public struct Rectangle {
        public int X, Y, Width, Height;

        public Rectangle(int x, int y, int width, int height) {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        public int Left { get { return X; } }
        public int Right { get { return X + Width; } }
        public int Top { get { return Y; } }
        public int Bottom { get { return Y + Height; } }
        public Point Center { get { return new Point(X + Width / 2, Y + Height / 2); } }
    }

    public static class MathHelper {
        public const float Pi = (float)Math.PI;
        public const float TwoPi = (float)(Math.PI * 2);
        public const float PiOver2 = (float)(Math.PI / 2);
        public const float PiOver4 = (float)(Math.PI / 4);

        public static float Lerp(float value1, float value2, float amount) {
            return value1 + (value2 - value1) * amount;
        }
    }

    public class GameTime {
        public TimeSpan TotalGameTime { get; private set; }
        public TimeSpan ElapsedGameTime { get; private set; }

        internal GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime) {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }
    }

    public class CurveKey {
        public float Position { get; private set; }
        public float Value { get; private set; }

        public CurveKey(float position, float value) {
            Position = position;
            Value = value;
        }
    }

    /// <summary>
    /// Linear between neighbouring keys; before the first key and after the last it holds their
    /// values.
    /// </summary>
    public class Curve {
        public List<CurveKey> Keys { get; private set; }

        public Curve() {
            Keys = new List<CurveKey>();
        }

        public float Evaluate(float position) {
            List<CurveKey> keys = Keys.OrderBy(k => k.Position).ToList();
            if (keys.Count == 0) {
                return 0f;
            }
            if (position <= keys[0].Position) {
                return keys[0].Value;
            }
            for (int i = 1; i < keys.Count; i++) {
                if (position <= keys[i].Position) {
                    CurveKey from = keys[i - 1];
                    // The value moves in a straight line, so halfway between keys valued 0 and 1
                    // gives 0.5. XNA's CurveKey defaults to zero tangents with smooth continuity,
                    // so XNA eases between the keys along a Hermite curve instead.
                    return MathHelper.Lerp(from.Value, keys[i].Value, (position - from.Position) / (keys[i].Position - from.Position));
                }
            }
            return keys[keys.Count - 1].Value;
        }
    }
}
