// Stand-in for the host (ZwCAD's managed API, ZwSoft.ZwCAD.Colors): colours and transparency
// as the ribbon code reads and writes them. Written from GarreBex's calls only.
using System;

namespace ZwSoft.ZwCAD.Colors
{
    public enum ColorMethod
    {
        ByLayer,
        ByBlock,
        ByColor,
        ByAci,
        None
    }

    public class Color
    {
        // AutoCAD colour index 1..9: red, yellow, green, cyan, blue, magenta, white, dark grey, light grey
        static readonly int[] BaseRgb = { 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0x808080, 0xC0C0C0 };

        public ColorMethod ColorMethod { get; private set; }
        public short ColorIndex { get; private set; }
        public System.Drawing.Color ColorValue { get; private set; }

        public byte Red { get { return ColorValue.R; } }
        public byte Green { get { return ColorValue.G; } }
        public byte Blue { get { return ColorValue.B; } }
        public bool IsByLayer { get { return ColorMethod == ColorMethod.ByLayer; } }
        public bool IsByBlock { get { return ColorMethod == ColorMethod.ByBlock; } }
        public bool IsByAci { get { return ColorMethod == ColorMethod.ByAci; } }
        public bool IsNone { get { return ColorMethod == ColorMethod.None; } }

        // The index decides: 256 is ByLayer, 0 ByBlock, 257 None, 1..255 an index colour.
        public static Color FromColorIndex(ColorMethod colorMethod, short colorIndex)
        {
            ColorMethod method = colorIndex == 256 ? ColorMethod.ByLayer : colorIndex == 0 ? ColorMethod.ByBlock
                : colorIndex > 0 && colorIndex < 256 ? ColorMethod.ByAci : ColorMethod.None;
            return new Color { ColorMethod = method, ColorIndex = colorIndex, ColorValue = AciToRgb(colorIndex) };
        }

        public static Color FromRgb(byte red, byte green, byte blue)
        {
            return new Color { ColorMethod = ColorMethod.ByColor, ColorIndex = -1, ColorValue = System.Drawing.Color.FromArgb(red, green, blue) };
        }

        static System.Drawing.Color AciToRgb(int index)
        {
            if (index >= 1 && index <= 9)
                return System.Drawing.Color.FromArgb(unchecked((int)0xFF000000) | BaseRgb[index - 1]);
            // Indexes 250..255 and 10..249 are computed by formula in this stub, so they can
            // differ from the host's fixed palette: index 255 gives 51 + 5 * 40 = 251 grey here,
            // where the host's 255 is white.
            if (index >= 250 && index <= 255)
            {
                int grey = 51 + (index - 250) * 40;
                return System.Drawing.Color.FromArgb(grey, grey, grey);
            }
            if (index < 10 || index > 249)
                return System.Drawing.Color.White;
            // 10..249: 24 hues of 10 shades each, darker every second step, half saturated on odd steps
            double hue = (index - 10) / 10 * 15.0, value = 1.0 - ((index % 10) / 2) * 0.2, saturation = index % 2 == 0 ? 1.0 : 0.5;
            Func<double, int> channel = n =>
            {
                double k = (n + hue / 60.0) % 6;
                return (int)Math.Round(255 * value * (1 - saturation * Math.Max(0, Math.Min(Math.Min(k, 4 - k), 1))));
            };
            return System.Drawing.Color.FromArgb(channel(5), channel(3), channel(1));
        }

        public override bool Equals(object obj)
        {
            Color other = obj as Color;
            return !ReferenceEquals(other, null) && other.ColorMethod == ColorMethod && other.ColorIndex == ColorIndex
                && other.ColorValue.ToArgb() == ColorValue.ToArgb();
        }

        public override int GetHashCode()
        {
            return ColorValue.ToArgb() ^ ((int)ColorMethod << 24) ^ ColorIndex;
        }

        public static bool operator ==(Color a, Color b)
        {
            return ReferenceEquals(a, null) ? ReferenceEquals(b, null) : a.Equals(b);
        }

        public static bool operator !=(Color a, Color b)
        {
            return !(a == b);
        }
    }

    public enum TransparencyMethod
    {
        kInvalid = -2,
        ByLayer = 0,
        ByBlock = 1,
        ByAlpha = 2,
        kByLayer = ByLayer,
        kByBlock = ByBlock,
        kByAlpha = ByAlpha
    }

    // The default value is ByLayer.
    public struct Transparency
    {
        TransparencyMethod method;
        byte alpha;

        public Transparency(byte alpha)
        {
            method = TransparencyMethod.ByAlpha;
            this.alpha = alpha;
        }

        public byte Alpha { get { return alpha; } }
        public bool IsByAlpha { get { return method == TransparencyMethod.ByAlpha; } }
        public bool IsByLayer { get { return method == TransparencyMethod.ByLayer; } }
        public bool IsByBlock { get { return method == TransparencyMethod.ByBlock; } }

        public void SetMethod(TransparencyMethod transparencyMethod)
        {
            method = transparencyMethod;
        }

        public void SetAlpha(byte value)
        {
            method = TransparencyMethod.ByAlpha;
            alpha = value;
        }
    }
}
