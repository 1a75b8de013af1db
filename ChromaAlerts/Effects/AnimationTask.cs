/*
 * Runs an effect's Play over and over on a thread-pool task until stopped. Start creates a fresh
 * cancellation source and loops Play while no cancellation is requested, and Stop cancels it.
 * Cancellation is checked only between Play calls, so a Play already running finishes first.
 */
using System.Threading;
using System.Threading.Tasks;
using Corale.Colore.Core;

namespace ChromaAlerts.Effects
{
    class AnimationTask<Animation> where Animation : IEffect
    {
        private readonly Animation _animation;
        private readonly IChroma _chroma;
        private CancellationTokenSource tokenSource;
        private Task animationTask;

        public AnimationTask(Animation animation, IChroma chroma)
        {
            _animation = animation;
            _chroma = chroma;
        }

        public void Start()
        {
            tokenSource = new CancellationTokenSource();
            animationTask = Task.Run(() =>
            {
                while (!tokenSource.Token.IsCancellationRequested)
                {
                    _animation.Play(_chroma);
                }
            }, tokenSource.Token);
        }

        /// <summary>
        /// Needs a prior Start, which is where tokenSource is created.
        /// </summary>
        public void Stop()
        {
            tokenSource.Cancel();
        }
    }
}
