using System.Windows.Media;
using System.Xml.Serialization;
using ChromaAlerts.APIs.Services;
using Prism.Mvvm;

namespace ChromaAlerts.Models
{
    /// <summary>
    /// A chat effect source: asked about each chat message, it tells whether its Color flashes. It
    /// is an abstract class, not an interface, so that XmlSerializer can store the list of sources;
    /// every concrete type must be named below to be known to it.
    /// </summary>
    [XmlInclude(typeof(ChatMessageContains))]
    [XmlInclude(typeof(ChatMessageLines))]
    public abstract class IEffectSource : BindableBase
    {
        private Color color;

        public Color Color
        {
            get { return color; }
            set { SetProperty(ref color, value); }
        }

        public abstract bool Matches(IRCPrivMessage message);
    }
}
