/*
 * Carries background styling values (corner radius, fill, focus fill, stroke) and resolves to the
 * platform effect through its identifier.
 */
using Xamarin.Forms;
namespace Net.Galvonix.UI
{
    public class BackgorundEffect : RoutingEffect
    {
        public int CornerRadius { get; set; }
        public Color BgColor { get; set; }
        public Color FocusBgColor { get; set; }

        public Color StrokeColor { get; set; }
        public int StrokeWidth { get; set; }
        public BackgorundEffect() : base("XamarinDocs.BackgroundEffect")
        {
        }
    }
}
