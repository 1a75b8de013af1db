using System.Linq;
using System.Threading;
using ChromaAlerts.Effects;
using Corale.Colore.Core;
using Xunit;
using KeyboardDirection = Corale.Colore.Razer.Keyboard.Effects.Direction;
using MouseDirection = Corale.Colore.Razer.Mouse.Effects.Direction;

namespace ChromaAlerts.Tests
{
    public class EffectTests
    {
        [Fact]
        public void WaveRunsForItsDurationThenClearsTheDevices()
        {
            var chroma = Chroma.Instance;
            var play = new Thread(() => new RealWaveEffect(1000).Play(chroma));
            play.Start();
            // The checks below run at 300 ms, while the 1000 wave must still be playing, as
            // IsAlive asserts.
            Thread.Sleep(300);

            Assert.Equal(KeyboardDirection.LeftToRight, chroma.Keyboard.Effect);
            Assert.Equal(MouseDirection.BackToFront, chroma.Mouse.Effect);
            // The first ChromaLink color is skipped; at least one of the rest must be lit.
            Assert.Contains(chroma.ChromaLink.Colors.Skip(1), color => color.R + color.G + color.B > 0);
            Assert.True(play.IsAlive);

            // Once Play returns, both device effects must be cleared.
            play.Join();
            Assert.Null(chroma.Keyboard.Effect);
            Assert.Null(chroma.Mouse.Effect);
        }
    }
}
