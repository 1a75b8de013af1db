/*
 * Plays a timed colour wave on Razer Chroma devices through the Colore library. Play starts each
 * device's built-in wave on keyboard, keypad, mouse and mousepad. It then runs a background thread
 * that writes sine-based colours to Chroma Link LEDs every 50 ms. It blocks for Duration
 * milliseconds, aborts that thread and clears every device. KeyboardWave builds a similar endless
 * thread that paints keyboard columns instead of link LEDs.
 */
using System;
using System.Threading;
using Corale.Colore.Core;
using Corale.Colore.Razer.Headset.Effects;
using Corale.Colore.Razer.Keyboard.Effects;
using Corale.Colore.Razer.Keypad.Effects;
using Corale.Colore.Razer.Mouse.Effects;
using Corale.Colore.Razer.Mousepad.Effects;
using Color = Corale.Colore.Core.Color;
using Direction = Corale.Colore.Razer.Keyboard.Effects.Direction;

namespace ChromaAlerts.Effects
{
    internal class WaveEffect : IEffect
    {
        /// <summary>
        ///     Duration  of effect in milliseconds.
        /// </summary>
        public int Duration { get; set; }

        /// <summary>
        ///     Wave Effect
        /// </summary>
        /// <param name="duration">Duration of effect in milliseconds.</param>
        public WaveEffect(int duration)
        {
            Duration = duration;
        }

        /// <summary>
        ///     Chroma Wave Effect.
        /// </summary>
        /// <param name="chroma">Chroma Instance.</param>
        /// <returns>Thread object to manage effect.</returns>
        public Thread ChromaLinkWave(IChroma chroma)
        {
            // The loop never exits on its own; it stops only when the thread is aborted, as Play
            // does.
            return new Thread(() => {
                var frequency = 32;
                double amplitude = 256;
                // One sine period spans 32 phase steps of at least 50 ms each, so a full colour
                // cycle takes about 1.6 s or more.
                var angularFrequency = 2 * Math.PI / frequency;

                var phase = 0;
                while (true) {
                    for (var i = 0; i < 4; i++) {
                        // The channels use phase offsets of 2, 0 and 4 radians, so they peak at
                        // different times. The raw values range from -128 to 384. Example: i=0,
                        // phase=8 gives an angle of 2π/32·8 = π/2, so green = 1·256 + 128 = 384,
                        // which is clamped to 255.
                        double red = Math.Sin(angularFrequency * (i + phase) + 2) * amplitude + (amplitude / 2);
                        double green = Math.Sin(angularFrequency * (i + phase) + 0) * amplitude + (amplitude / 2);
                        double blue = Math.Sin(angularFrequency * (i + phase) + 4) * amplitude + (amplitude / 2);

                        // Clamping to 0..255 is needed before the byte cast, because out-of-range
                        // doubles would not saturate to the byte limits.
                        if (red > 255) {
                            red = 255;
                        }

                        if (blue > 255) {
                            blue = 255;
                        }

                        if (green > 255) {
                            green = 255;
                        }

                        if (red < 0) {
                            red = 0;
                        }

                        if (blue < 0) {
                            blue = 0;
                        }

                        if (green < 0) {
                            green = 0;
                        }

                        var color = new Color((byte) red, (byte) green, (byte) blue);
                        // Writes LEDs at indices 1 to 4; neighbouring LEDs are one phase step
                        // apart, which makes the wave move.
                        chroma.ChromaLink[i + 1] = color;
                    }
                    Thread.Sleep(50);
                    phase += 1;
                    // Phase wraps at 32, where the angle reaches 2π, so the colours continue
                    // without a jump.
                    if (phase >= frequency)
                        phase = 0;
                }
            });
        }


        /// <summary>
        ///     Keyboard Wave Effect.
        /// </summary>
        /// <param name="chroma">Chroma Instance.</param>
        /// <returns>Thread object to manage effect.</returns>
        public Thread KeyboardWave(IChroma chroma)
        {
            return new Thread(() => {
                // A 22-step period gives a faster cycle than the link wave; offset 128 equals
                // amplitude / 2, as above.
                var frequency = 22;
                double offset = 128;
                double amplitude = 256;
                var angularFrequency = 2 * Math.PI / frequency;

                var phase = 0;
                while (true) {
                    for (var i = 0; i < 4; i++) {
                        double red = Math.Sin(angularFrequency * (i + phase) + 2) * amplitude + offset;
                        double green = Math.Sin(angularFrequency * (i + phase) + 0) * amplitude + offset;
                        double blue = Math.Sin(angularFrequency * (i + phase) + 4) * amplitude + offset;

                        if (red > 255) {
                            red = 255;
                        }

                        if (blue > 255) {
                            blue = 255;
                        }

                        if (green > 255) {
                            green = 255;
                        }

                        if (red < 0) {
                            red = 0;
                        }

                        if (blue < 0) {
                            blue = 0;
                        }

                        if (green < 0) {
                            green = 0;
                        }

                        var color = new Color((byte) red, (byte) green, (byte) blue);
                        for (var j = 0; j < 6; j++) {
                            // Rows 0–5 of column i all get the same colour, so the first four
                            // columns form vertical bands.
                            chroma.Keyboard[j, i] = color;
                        }
                    }

                    Thread.Sleep(50);
                    phase += 1;
                    // With > instead of >=, phase reaches 22, a full period, so the frame at 22
                    // repeats the one at 0.
                    if (phase > frequency)
                        phase = 0;
                }
            });
        }

        /// <summary>
        ///     Play Effect
        /// </summary>
        /// <param name="chroma">Chroma Instance</param>
        public void Play(IChroma chroma)
        {
            // The direction name is parsed into each device's own Direction enum; the mouse gets
            // BackToFront when it is LeftToRight, otherwise FrontToBack.
            var direction = "LeftToRight";

            // The built-in waves go through the Chroma.Instance singleton, while the link thread
            // writes through the chroma argument.
            Chroma.Instance.Keyboard.SetWave((Direction) Enum.Parse(typeof (Direction), direction));
            Chroma.Instance.Keypad.SetWave((Corale.Colore.Razer.Keypad.Effects.Direction) Enum.Parse(typeof (Corale.Colore.Razer.Keypad.Effects.Direction), direction));
            var mouseDirection = direction == "LeftToRight" ? "BackToFront" : "FrontToBack";
            Chroma.Instance.Mouse.SetWave((Corale.Colore.Razer.Mouse.Effects.Direction)Enum.Parse(typeof (Corale.Colore.Razer.Mouse.Effects.Direction), mouseDirection));
            Chroma.Instance.Mousepad.SetWave((Corale.Colore.Razer.Mousepad.Effects.Direction)Enum.Parse(typeof (Corale.Colore.Razer.Mousepad.Effects.Direction), direction));
            var thread = ChromaLinkWave(chroma);
            thread.Start();
            // The calling thread is blocked for Duration ms while the link thread animates.
            Thread.Sleep(Duration);
            // Aborting ends the endless loop, and ClearAll follows so the devices do not keep
            // their last colours.
            thread.Abort();
            ClearAll();
        }

        /// <summary>
        /// Clear All Devices
        /// </summary>
        private void ClearAll()
        {
            // Resets six device types, including the headset, which Play never sets.
            Chroma.Instance.Headset.Clear();
            Chroma.Instance.Mouse.Clear();
            Chroma.Instance.Mousepad.Clear();
            Chroma.Instance.Keyboard.Clear();
            Chroma.Instance.Keypad.Clear();
            Chroma.Instance.ChromaLink.Clear();
        }
    }
}
