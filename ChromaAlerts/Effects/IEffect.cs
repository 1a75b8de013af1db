using Corale.Colore.Core;

namespace ChromaAlerts.Effects
{
    /// <summary>
    /// Implementations play one alert effect on the given Chroma instance.
    /// </summary>
    public interface IEffect
    {
        /// <summary>
        ///     Play Effect
        /// </summary>
        /// <param name="chroma">Chroma Class Instance</param>
        void Play(IChroma chroma);
    }
}
