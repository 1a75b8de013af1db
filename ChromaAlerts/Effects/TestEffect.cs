/*
 * Plays a keyboard test pattern set up by a colon-separated string. The constructor picks the
 * colour (green by default), optional key names and a per-key hold time. Play lights the other
 * devices, sweeps the colour over every keyboard key and back off, then blinks each listed key
 * before clearing all devices.
 */
using Corale.Colore.Core;
using Corale.Colore.Razer.Keyboard;
using Corale.Colore.Razer.Keyboard.Effects;
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace ChromaAlerts.Effects
{
    internal class TestEffect : IEffect
    {
        public Color Color { get; set; }
        public string Text { get; set; }
        public int Speed { get; set; } = 100;
        public TestEffect(string text)
        {
            Color = Colors.Green;
            // The field count selects the format. Two fields mean a Colors name such as "red:",
            // four mean "r:g:b:", and six mean "r:g:b:keys:speed:". Any other count keeps green.
            var fields = text.Split(':');
            if(fields.Length == 2)
            {
                // Looks up a public static Colors property by name, ignoring case; an unknown name
                // leaves the colour green.
                PropertyInfo prop = typeof(Colors).GetProperty(fields[0], BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (prop != null)
                {
                    if(prop.GetValue(null, null) is Color color)
                    {
                        Color = color;
                    }
                }
            }
            if (fields.Length == 4)
            {
                // byte.Parse throws on text that is not a number in 0–255, and that exception
                // propagates out of the constructor.
                Color = Color.FromRgb(byte.Parse(fields[0]), byte.Parse(fields[1]), byte.Parse(fields[2]));               
            }
            if(fields.Length == 6)
            {
                Color = Color.FromRgb(byte.Parse(fields[0]), byte.Parse(fields[1]), byte.Parse(fields[2]));
                Text = fields[3];
                // A speed that fails to parse keeps the default of 100, and the clamp below raises
                // anything lower to 100 ms. Example: "255:0:0:A,B:250:" gives red, keys A and B,
                // and 250 ms.
                try
                {
                    Speed = int.Parse(fields[4]);
                }
                catch (Exception)
                {
                }
                if(Speed < 100)
                {
                    Speed = 100;
                }
            }
        }

        public void Play(IChroma chroma)
        {
            var color = Color;
            var crColor = new Corale.Colore.Core.Color(color.R, color.G, color.B);
            LightAll(chroma);
            // Walks every Key enum value except Invalid, adding one key per 10 ms frame to the
            // same custom grid, so the keys light up cumulatively.
            var values = Enum.GetValues(typeof(Key));
            var customEffect = Custom.Create();
            foreach (var element in values)
            {
                if((Key)element != Key.Invalid)
                {
                    customEffect[(Key)element] = crColor;
                    chroma.Keyboard.SetCustom(customEffect);
                    System.Threading.Thread.Sleep(10);
                }

            }
            // Reversing the order turns the keys back to black one at a time, last lit first.
            Array.Reverse(values);
            foreach (var element in values)
            {
                if ((Key)element != Key.Invalid)
                {
                    customEffect[(Key)element] = Corale.Colore.Core.Color.Black;
                    chroma.Keyboard.SetCustom(customEffect);
                    System.Threading.Thread.Sleep(10);
                }
            }
            // Each comma-separated name that parses to a Key blinks. First the key shows alone,
            // then everything goes off, then the other devices and the key come back for Speed ms.
            // Names that fail to parse are skipped, and a null Text yields no keys.
            foreach (var t in (Text ?? string.Empty).Split(','))
            {
                if (Enum.TryParse(t, out Key key) && key != Key.Invalid)
                {
                    customEffect = Custom.Create();
                    customEffect[key] = crColor;
                    chroma.Keyboard.SetCustom(customEffect);
                    System.Threading.Thread.Sleep(100);
                    ClearAll(chroma);
                    System.Threading.Thread.Sleep(100);
                    LightAll(chroma);
                    // The grid still holds the key from the line above; sending it again restores
                    // it after ClearAll has blanked the keyboard.
                    customEffect[key] = crColor;
                    chroma.Keyboard.SetCustom(customEffect);
                    System.Threading.Thread.Sleep(Speed);
                }
            }
            System.Threading.Thread.Sleep(10);
            ClearAll(chroma);
            System.Threading.Thread.Sleep(100);

        }

        private void LightAll(IChroma chroma)
        {
            var color = Color;
            var crColor = new Corale.Colore.Core.Color(color.R, color.G, color.B);
            chroma.ChromaLink.SetStatic(crColor);
            chroma.Mouse.SetStatic(crColor, Corale.Colore.Razer.Mouse.Led.All);
            chroma.Mousepad.SetStatic(crColor);
            chroma.Headset.SetStatic(crColor);
            chroma.Keypad.SetStatic(crColor);
        }
        private void ClearAll(IChroma chroma)
        {
            chroma.Headset.Clear();
            chroma.Mouse.Clear();
            chroma.Mousepad.Clear();
            chroma.Keyboard.Clear();
            chroma.Keypad.Clear();
            chroma.ChromaLink.Clear();
        }

    }
}
