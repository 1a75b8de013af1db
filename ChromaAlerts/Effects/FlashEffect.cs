/*
 * Flashes every Chroma device in one colour a set number of times, then leaves all devices
 * cleared. Play converts the WPF colour to a Colore colour once. For each flash it clears all
 * devices, waits FlashSpeed ms, sets each device to the static colour and waits again.
 */
using Corale.Colore.Core;
using Corale.Colore.Razer.Keyboard.Effects;
using System.Threading;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace ChromaAlerts.Effects
{
    internal class FlashEffect : IEffect
    {
        public Color Color { get; set; }
        public int FlashSpeed { get; set; }

        public int FlashNum { get; set; }

        public FlashEffect(Color colorValue, int speed, int num)
        {
            Color = colorValue;
            FlashSpeed = speed;
            FlashNum = num;
        }

        public void Play(IChroma chroma)
        {
            var color = Color;
            var crColor = new Corale.Colore.Core.Color(color.R, color.G, color.B);
            // With FlashNum zero or negative there is no flash, and Play only clears the devices.
            // Example: FlashNum 5 with FlashSpeed 300 takes about 5 × 600 = 3000 ms.
            if (FlashNum > 0)
            {
                for (int i = 0; i < FlashNum; i++)
                {
                    ClearAll(chroma);
                    Thread.Sleep(FlashSpeed);
                    chroma.Headset.SetStatic(crColor);
                    chroma.Mouse.SetStatic(crColor, Corale.Colore.Razer.Mouse.Led.All);
                    chroma.Mousepad.SetStatic(crColor);
                    chroma.Keyboard.SetStatic(new Static(crColor));
                    chroma.Keypad.SetStatic(crColor);
                    chroma.ChromaLink.SetStatic(crColor);
                    Thread.Sleep(FlashSpeed);
                }
            }
            ClearAll(chroma);
        }
        private void ClearAll(IChroma chroma)
        {
            chroma.Headset.Clear();
            chroma.Mouse.Clear();
            chroma.Mousepad.Clear();
            chroma.Keyboard.Clear();
            chroma.ChromaLink.Clear();
            chroma.Keypad.Clear();
        }

    }
}
