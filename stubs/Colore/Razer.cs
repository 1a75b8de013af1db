// Stand-in for the Colore package's Corale.Colore.Razer namespaces: the keys, effects and
// directions that ChromaAlerts names. See Core.cs.
using Corale.Colore.Core;

namespace Corale.Colore.Razer.Keyboard
{
    /// <summary>Each key's value is its row times 256 plus its column on the keyboard grid.</summary>
    public enum Key
    {
        Escape = 0x0001,
        F1 = 0x0003, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        D1 = 0x0102, D2, D3, D4, D5, D6, D7, D8, D9, D0,
        Q = 0x0202, W, E, R, T, Y, U, I, O, P,
        A = 0x0302, S, D, F, G, H, J, K, L,
        Enter = 0x030E,
        Z = 0x0403, X, C, V, B, N, M,
        Space = 0x0507,
        Invalid = 0xFFFF
    }
}

namespace Corale.Colore.Razer.Keyboard.Effects
{
    public enum Direction
    {
        LeftToRight
    }

    public struct Static
    {
        public Color Color { get; }

        public Static(Color color)
        {
            Color = color;
        }
    }

    /// <summary>A colour for every key of the grid, shown by Keyboard.SetCustom.</summary>
    public sealed class Custom
    {
        public const int Rows = 6;
        public const int Columns = 22;

        private readonly Color[,] colors = new Color[Rows, Columns];

        public static Custom Create() => new Custom();

        public Color this[int row, int column]
        {
            get => colors[row, column];
            set => colors[row, column] = value;
        }

        public Color this[Key key]
        {
            set => colors[(int)key >> 8, (int)key & 0xFF] = value;
        }
    }
}

namespace Corale.Colore.Razer.Headset.Effects
{
    /// <summary>ChromaAlerts only opens this namespace; the headset shows a static colour alone.</summary>
    public struct Static
    {
    }
}

namespace Corale.Colore.Razer.Mouse
{
    public enum Led
    {
        All
    }
}

namespace Corale.Colore.Razer.Mouse.Effects
{
    public enum Direction
    {
        None,
        BackToFront,
        FrontToBack
    }
}

namespace Corale.Colore.Razer.Keypad.Effects
{
    public enum Direction
    {
        LeftToRight
    }
}

namespace Corale.Colore.Razer.Mousepad.Effects
{
    public enum Direction
    {
        LeftToRight
    }
}
