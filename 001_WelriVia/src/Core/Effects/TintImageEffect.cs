/*
 * Xamarin.Forms routing effect that exposes a settable tint color to whichever platform effect it
 * resolves to.
 */
using Xamarin.Forms;

namespace Core.Effects
{
    public class TintImageEffect : RoutingEffect
    {
        public const string GroupName = "MyCompany";
        public const string Name = "TintImageEffect";
        public Xamarin.Forms.Color TintColor { get; set; }
       
        /// <summary>
        /// The effect id is the group name and effect name joined by a dot.
        /// </summary>
        public TintImageEffect()
            : base($"{GroupName}.{Name}")
        {
        }
    }
}
