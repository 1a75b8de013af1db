// Stand-in for the Colore package (Corale.Colore.Core), the wrapper of the Razer Chroma SDK, which
// drives lighting devices. No registry here serves it and no device is attached, so nothing is lit:
// each device only keeps what it would show, its colours or the built-in effect running, so that a
// caller can read what an effect did. Only the members that ChromaAlerts calls; on Windows the real
// package replaces it.
using System;
using Corale.Colore.Razer.Keyboard.Effects;

namespace Corale.Colore.Core
{
    public struct Color
    {
        public static readonly Color Black = new Color(0, 0, 0);

        public byte R { get; }
        public byte G { get; }
        public byte B { get; }

        public Color(byte red, byte green, byte blue)
        {
            R = red;
            G = green;
            B = blue;
        }
    }

    public interface IChroma
    {
        Headset Headset { get; }
        Mouse Mouse { get; }
        Mousepad Mousepad { get; }
        Keyboard Keyboard { get; }
        Keypad Keypad { get; }
        ChromaLink ChromaLink { get; }
    }

    public sealed class Chroma : IChroma
    {
        public static IChroma Instance { get; } = new Chroma();

        public Headset Headset { get; } = new Headset();
        public Mouse Mouse { get; } = new Mouse();
        public Mousepad Mousepad { get; } = new Mousepad();
        public Keyboard Keyboard { get; } = new Keyboard();
        public Keypad Keypad { get; } = new Keypad();
        public ChromaLink ChromaLink { get; } = new ChromaLink();
    }

    /// <summary>
    /// What a device shows: one colour per LED, or Effect, the built-in effect that runs instead.
    /// </summary>
    public abstract class Device
    {
        public Color[] Colors { get; }
        public object Effect { get; protected set; }

        protected Device(int leds)
        {
            Colors = new Color[leds];
        }

        public void Clear()
        {
            Effect = null;
            Array.Clear(Colors, 0, Colors.Length);
        }

        protected void Fill(Color color)
        {
            Effect = null;
            for (var i = 0; i < Colors.Length; i++)
                Colors[i] = color;
        }

        protected void SetLed(int index, Color color)
        {
            Effect = null;
            Colors[index] = color;
        }
    }

    public sealed class Headset : Device
    {
        public Headset() : base(1) { }

        public void SetStatic(Color color) => Fill(color);
    }

    /// <summary>Grid of 9 x 7 LEDs, addressed [x, y].</summary>
    public sealed class Mouse : Device
    {
        public Mouse() : base(9 * 7) { }

        public Color this[int x, int y] { set => SetLed(y * 9 + x, value); }

        public void SetStatic(Color color, Razer.Mouse.Led led) => Fill(color);

        public void SetWave(Razer.Mouse.Effects.Direction direction) => Effect = direction;
    }

    public sealed class Mousepad : Device
    {
        public Mousepad() : base(15) { }

        public void SetStatic(Color color) => Fill(color);

        public void SetWave(Razer.Mousepad.Effects.Direction direction) => Effect = direction;
    }

    /// <summary>Grid of Custom.Rows x Custom.Columns keys, addressed [row, column].</summary>
    public sealed class Keyboard : Device
    {
        public Keyboard() : base(Custom.Rows * Custom.Columns) { }

        public Color this[int row, int column] { set => SetLed(row * Custom.Columns + column, value); }

        public void SetStatic(Static effect) => Fill(effect.Color);

        public void SetWave(Direction direction) => Effect = direction;

        public void SetCustom(Custom effect)
        {
            for (var row = 0; row < Custom.Rows; row++)
                for (var column = 0; column < Custom.Columns; column++)
                    SetLed(row * Custom.Columns + column, effect[row, column]);
        }
    }

    public sealed class Keypad : Device
    {
        public Keypad() : base(4 * 5) { }

        public void SetStatic(Color color) => Fill(color);

        public void SetWave(Razer.Keypad.Effects.Direction direction) => Effect = direction;
    }

    /// <summary>LEDs 1 to 4 are the linked lights; 0 is the whole strip.</summary>
    public sealed class ChromaLink : Device
    {
        public ChromaLink() : base(5) { }

        public Color this[int index] { set => SetLed(index, value); }

        public void SetStatic(Color color) => Fill(color);
    }
}
