using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace PatternsOfLight.Utilities
{
    /// <summary>
    /// A color curve, interpolating from one color to another.
    /// 
    /// Unlike Color.Lerp, this object allows for more than two colors, by specifying
    /// keys.
    /// </summary>
    class ColorCurve
    {
        
        /// <summary>
        /// One curve per channel; each key writes the same position to all four, so they stay in
        /// step.
        /// </summary>
        Curve r, g, b, a;

        public ColorCurve()
        {
            r = new Curve();
            g = new Curve();
            b = new Curve();
            a = new Curve();
        }

        public void AddKey(float position, Color color)
        {
            // Channels are stored as 0 to 1 floats from ToVector4, matching the float Color
            // constructor in Evaluate.
            r.Keys.Add(new CurveKey(position, color.ToVector4().X));
            g.Keys.Add(new CurveKey(position, color.ToVector4().Y));
            b.Keys.Add(new CurveKey(position, color.ToVector4().Z));
            a.Keys.Add(new CurveKey(position, color.ToVector4().W));
        }

        /// <summary>
        /// Outside the first and last key the result follows each Curve's default loop setting.
        /// </summary>
        public Color Evaluate(float position)
        {            
            return new Color(r.Evaluate(position), g.Evaluate(position), b.Evaluate(position), a.Evaluate(position));
        }

    }
}
