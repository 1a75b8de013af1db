/*
 * Produces rainbow wave lighting across Chroma devices. Play starts the devices' built-in wave
 * effects through the shared Chroma.Instance and runs a software wave on the Chroma Link LEDs in a
 * background thread for Duration milliseconds. It then aborts that thread and clears every device.
 * The three wave builders share one scheme: an offset advances each frame, each LED or column maps
 * to a percentage of a 22-position cycle, and GetColorFromSteps blends between the two gradient
 * stops around that percentage.
 */
using ChromaAlerts.Properties;
using Corale.Colore.Core;
using Corale.Colore.Razer.Keyboard;
using Corale.Colore.Razer.Keyboard.Effects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace ChromaAlerts.Effects
{
    class RealWaveEffect : IEffect
    {
        public int Duration { get; set; }
        /// <summary>
        /// Gradient stops keyed by percentage from 0 to 100, starting and ending on red. Keys must
        /// stay in ascending order as written, because GetColorFromSteps walks them in enumeration
        /// order.
        /// </summary>
        private Dictionary<int, Color> StepsKeyboard = new Dictionary<int, Color>() {
            { 0, new Color(255, 0, 0) },
            { 24, new Color(0, 255, 0) },
            { 48, new Color(0, 0, 255) },
            { 64, new Color(128, 128, 0) },
            { 100, new Color(255, 0, 0) },
        };

        /// <summary>
        /// Six-colour spectrum stops used by the Chroma Link and mouse waves, which also start and
        /// end on red.
        /// </summary>
        private Dictionary<int, Color> StepsSpectrum = new Dictionary<int, Color>() {
            { 0, new Color(255, 0, 0) },
            { 17, new Color(255, 255, 0) },
            { 34, new Color(0, 255, 0) },
            { 52, new Color(0, 255, 255) },
            { 72, new Color(0, 0, 255) },
            { 89, new Color(255, 0, 255) },
            { 100, new Color(255, 0, 0) },
        };

        public RealWaveEffect(int duration)
        {
            Duration = duration;
        }

        public Thread ChromaLinkWave(IChroma chroma)
        {
            // The thread loops forever until the caller ends it; Play does so with Abort.
            // IsBackground keeps the thread from holding the process open.
            return new Thread(() =>
            {
                var PrimaryKeys = 4;
                var TotalKeys = 22;
                var Offset = 0;
                while (true)
                {
                    for (int x = 0; x < PrimaryKeys; x++)
                    {
                        // Offset shifts which of the 22 cycle positions each of the 4 LEDs shows.
                        // For example, Offset 20 and x 3 give index 23 % 22 = 1, which is 4.55
                        // percent.
                        var index = (Offset + x) % TotalKeys;
                        var percentValue = 100d / TotalKeys * index;
                        var color = GetColorFromSteps(StepsSpectrum, percentValue);
                        // Writes LEDs 1 through 4 of the Chroma Link.
                        chroma.ChromaLink[x + 1] = color;
                    }
                    Thread.Sleep(50);
                    Offset++;
                    // Offset runs from 0 through 22 before it resets, and the modulo above keeps
                    // index within 0–21.
                    if (Offset > TotalKeys)
                    {
                        Offset = 0;
                    }
                }
            })
            {
                IsBackground = true
            };
        }

        public Thread KeyboardWave(IChroma chroma)
        {
            return new Thread(() =>
            {
                var PrimaryKeys = 22;
                var TotalKeys = 22;
                var Offset = 0;
                var customEffect = Custom.Create();
                Color color;
                while (true)
                {
                    for (int x = 0; x < PrimaryKeys; x++)
                    {
                        var index = (Offset + x) % TotalKeys;
                        var percentValue = 100d / TotalKeys * index;
                        color = GetColorFromSteps(StepsKeyboard, percentValue);
                        // Paints the whole of column x, rows 0–5, in one colour, which gives a
                        // horizontal wave across 22 columns.
                        for (int y = 0; y < 6; y++)
                        {
                            customEffect[y, x] = color;
                        }
                        // Copies row 5 column 11 into row 0 column 20. This runs on every column
                        // pass, so that cell ends up with column 11's colour for the current
                        // frame.
                        customEffect[0, 20] = customEffect[5, 11];
                    }
                    // The whole grid is sent once per frame, roughly every 50 ms.
                    chroma.Keyboard.SetCustom(customEffect);
                    Thread.Sleep(50);
                    Offset++;
                    if (Offset > TotalKeys)
                    {
                        Offset = 0;
                    }
                }
            })
            {
                IsBackground = true
            };
        }

        public Thread MouseWave(IChroma chroma, Corale.Colore.Razer.Mouse.Effects.Direction direction)
        {
            return new Thread(() =>
            {
                var PrimaryKeys = 9;
                var TotalKeys = 22;
                var Offset = 0;
                Color color;
                while (true)
                {
                    for (int x = 0; x < PrimaryKeys; x++)
                    {
                        var index = (Offset + x) % TotalKeys;
                        var percentValue = 100d / TotalKeys * index;
                        color = GetColorFromSteps(StepsSpectrum, percentValue);
                        for (int y = 0; y < 7; y++)
                        {
                            var leftRightOffset = x;
                            // Direction None mirrors the columns, so the wave runs the other way
                            // across the mouse's 9 columns. Any other direction uses x as it is.
                            if (direction == Corale.Colore.Razer.Mouse.Effects.Direction.None)
                            {
                                leftRightOffset = PrimaryKeys - 1 - x;
                            }
                            chroma.Mouse[leftRightOffset, y] = color;
                        }
                    }
                    Thread.Sleep(66);
                    Offset++;
                    if (Offset > TotalKeys)
                    {
                        Offset = 0;
                    }
                }
            })
            {
                IsBackground = true
            };
        }

        /// <summary>
        /// Finds the last stop at or below percent and the next stop above it, then blends by how
        /// far percent lies between them. Example with StepsKeyboard at percent 22.73 (index 5):
        /// the start is 0 (red) and the end is 24 (green), so the fraction is 22.73 / 24 ≈ 0.947,
        /// giving R 13, G 241, B 0. The callers keep percent below 100 (at most 100/22 × 21 ≈
        /// 95.45), so an end stop above the start always exists.
        /// </summary>
        Color GetColorFromSteps(Dictionary<int, Color> Steps, double percent)
        {
            var scolor = Steps.Reverse().FirstOrDefault(a => a.Key <= percent);
            var ecolor = Steps.FirstOrDefault(a => a.Key > scolor.Key);
            var steps = ecolor.Key - scolor.Key;
            var relperc = 100d / steps * (percent - scolor.Key);
            var finalPerc = relperc / 100f;
            return BlendColors(scolor, ecolor, finalPerc);
        }

        Color BlendColors(KeyValuePair<int, Color> startcolor, KeyValuePair<int, Color> endcolor, double perc)
        {
            // Linear interpolation on each channel. The byte cast truncates toward zero, so 255 ×
            // 0.053 ≈ 13.5 becomes 13.
            byte _r = (byte)((endcolor.Value.R * perc + startcolor.Value.R * (1d - perc)));
            byte _g = (byte)((endcolor.Value.G * perc + startcolor.Value.G * (1d - perc)));
            byte _b = (byte)((endcolor.Value.B * perc + startcolor.Value.B * (1d - perc)));
            return new Color(_r, _g, _b);
        }

        public void Play(IChroma chroma)
        {
            // One direction name is parsed into the keyboard, keypad and mousepad Direction enums,
            // so it must be a member name in each of them; Enum.Parse throws otherwise.
            var direction = "LeftToRight";
            Corale.Colore.Core.Chroma.Instance.Keyboard.SetWave((Direction)Enum.Parse(typeof(Direction), direction));
            Corale.Colore.Core.Chroma.Instance.Keypad.SetWave((Corale.Colore.Razer.Keypad.Effects.Direction)Enum.Parse(typeof(Corale.Colore.Razer.Keypad.Effects.Direction), direction));

            // The mouse wave gets a front/back name instead: LeftToRight maps to BackToFront, and
            // any other value maps to FrontToBack.
            var mouseDirection = direction == "LeftToRight" ? "BackToFront" : "FrontToBack";
            Corale.Colore.Core.Chroma.Instance.Mouse.SetWave((Corale.Colore.Razer.Mouse.Effects.Direction)Enum.Parse(typeof(Corale.Colore.Razer.Mouse.Effects.Direction), mouseDirection));
            Corale.Colore.Core.Chroma.Instance.Mousepad.SetWave((Corale.Colore.Razer.Mousepad.Effects.Direction)Enum.Parse(typeof(Corale.Colore.Razer.Mousepad.Effects.Direction), direction));
            // Only the Chroma Link runs the software wave here. The chroma parameter reaches just
            // this thread, while the other device calls go through Chroma.Instance.
            var t = ChromaLinkWave(chroma);
            t.Start();
            // Blocks the caller for Duration milliseconds. Abort then ends the endless loop, and
            // ClearAll turns everything off, including the hardware waves.
            Thread.Sleep(Duration);
            t.Abort();
            ClearAll();
        }

        private void ClearAll()
        {
            Corale.Colore.Core.Chroma.Instance.Headset.Clear();
            Corale.Colore.Core.Chroma.Instance.Mouse.Clear();
            Corale.Colore.Core.Chroma.Instance.Mousepad.Clear();
            Corale.Colore.Core.Chroma.Instance.Keyboard.Clear();
            Corale.Colore.Core.Chroma.Instance.Keypad.Clear();
            Corale.Colore.Core.Chroma.Instance.ChromaLink.Clear();
        }
    }
}
