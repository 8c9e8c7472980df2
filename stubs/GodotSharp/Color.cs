// Stand-in for the Godot engine (see shared/STANDIN.md): written from what src/ calls.
using System;
using System.Globalization;

namespace Godot
{
    public struct Color : IEquatable<Color>
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b, float a = 1.0f)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public Color(Color c, float a)
        {
            r = c.r;
            g = c.g;
            b = c.b;
            this.a = a;
        }

        // "RRGGBB" or "AARRGGBB", with or without a leading '#', as Godot 3 reads them.
        public Color(string rgba)
        {
            if (rgba.Length == 0)
            {
                r = 0f;
                g = 0f;
                b = 0f;
                a = 1.0f;
                return;
            }

            if (rgba[0] == '#')
            {
                rgba = rgba.Substring(1);
            }

            bool alpha;
            if (rgba.Length == 8)
            {
                alpha = true;
            }
            else if (rgba.Length == 6)
            {
                alpha = false;
            }
            else
            {
                throw new ArgumentOutOfRangeException("Invalid color code. Length is " + rgba.Length + " but a length of 6 or 8 is expected: " + rgba);
            }

            int from = 0;
            if (alpha)
            {
                a = ParseCol8(rgba, 0, "Alpha") / 255f;
                from = 2;
            }
            else
            {
                a = 1.0f;
            }
            r = ParseCol8(rgba, from, "Red") / 255f;
            g = ParseCol8(rgba, from + 2, "Green") / 255f;
            b = ParseCol8(rgba, from + 4, "Blue") / 255f;
        }

        private static int ParseCol8(string str, int index, string part)
        {
            if (!int.TryParse(str.Substring(index, 2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out int value))
            {
                throw new ArgumentOutOfRangeException("Invalid color code. " + part + " part is not valid hexadecimal: " + str);
            }
            return value;
        }

        // Hue in [0, 1).
        public float h
        {
            get
            {
                float max = Math.Max(r, Math.Max(g, b));
                float min = Math.Min(r, Math.Min(g, b));
                float delta = max - min;

                if (delta == 0f)
                {
                    return 0f;
                }

                float hue;
                if (r == max)
                {
                    hue = (g - b) / delta;
                }
                else if (g == max)
                {
                    hue = 2f + (b - r) / delta;
                }
                else
                {
                    hue = 4f + (r - g) / delta;
                }

                hue /= 6.0f;
                if (hue < 0f)
                {
                    hue += 1.0f;
                }
                return hue;
            }
        }

        public float s
        {
            get
            {
                float max = Math.Max(r, Math.Max(g, b));
                float min = Math.Min(r, Math.Min(g, b));
                return max != 0f ? (max - min) / max : 0f;
            }
        }

        public float v => Math.Max(r, Math.Max(g, b));

        public static Color FromHsv(float hue, float saturation, float value, float alpha = 1.0f)
        {
            if (saturation == 0f)
            {
                return new Color(value, value, value, alpha);
            }

            hue *= 6.0f;
            hue %= 6f;
            int i = (int)hue;

            float f = hue - i;
            float p = value * (1 - saturation);
            float q = value * (1 - saturation * f);
            float t = value * (1 - saturation * (1 - f));

            switch (i)
            {
                case 0:
                    return new Color(value, t, p, alpha);
                case 1:
                    return new Color(q, value, p, alpha);
                case 2:
                    return new Color(p, value, t, alpha);
                case 3:
                    return new Color(p, q, value, alpha);
                case 4:
                    return new Color(t, p, value, alpha);
                default:
                    return new Color(value, p, q, alpha);
            }
        }

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public bool Equals(Color other) => r == other.r && g == other.g && b == other.b && a == other.a;

        public override int GetHashCode() => r.GetHashCode() ^ g.GetHashCode() ^ b.GetHashCode() ^ a.GetHashCode();

        public override string ToString() => string.Format("{0},{1},{2},{3}", r.ToString(), g.ToString(), b.ToString(), a.ToString());
    }
}
