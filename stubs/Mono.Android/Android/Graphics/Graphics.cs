// Stand-in for Android.Graphics (Mono.Android): colours, colour filters and drawables (the app's
// drawable files by name).
using System;
using System.IO;

namespace Android.Graphics
{
    public struct Color
    {
        public Color(byte r, byte g, byte b, byte a)
        {
            R = r;
            G = g;
            B = b;
            A = a;
        }

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
        public byte A { get; }

        public static Color Black => new Color(0, 0, 0, 255);
        public static Color Transparent => new Color(0, 0, 0, 0);

        public static explicit operator int(Color c) => (c.A << 24) | (c.R << 16) | (c.G << 8) | c.B;

        public override string ToString() => "#" + ((int)this).ToString("X8");
    }

    public static class PorterDuff
    {
        public enum Mode
        {
            SrcIn = 5,
        }
    }
}

namespace Android.Graphics.Drawables
{
    public enum ShapeType
    {
        Rectangle = 0,
    }

    public class Drawable : Java.Lang.Object
    {
        /// <summary>Stand-in hook: the drawable's file, or null for one made in code.</summary>
        public string FileName { get; private set; }
        public Color? ColorFilter { get; private set; }

        internal static Drawable FromFile(string path)
        {
            if (!File.Exists(path))
            {
                throw new Android.Content.Res.Resources.NotFoundException("File " + path);
            }
            return new Drawable { FileName = Path.GetFileName(path) };
        }

        public void SetColorFilter(Color color, PorterDuff.Mode mode)
        {
            // The mode is ignored in this stub and only the colour is kept; Android applies the
            // colour with the given Porter-Duff mode.
            ColorFilter = color;
        }

        public override string ToString() => FileName ?? GetType().Name;
    }

    public class GradientDrawable : Drawable
    {
        public ShapeType Shape { get; private set; }
        public float CornerRadius { get; private set; }
        public int StrokeWidth { get; private set; }
        public Color StrokeColor { get; private set; }
        public int Color { get; private set; }

        public void SetShape(ShapeType shape)
        {
            Shape = shape;
        }

        public void SetCornerRadius(float radius)
        {
            CornerRadius = radius;
        }

        public void SetStroke(int width, Color color)
        {
            StrokeWidth = width;
            StrokeColor = color;
        }

        public void SetColor(int argb)
        {
            Color = argb;
        }
    }
}
