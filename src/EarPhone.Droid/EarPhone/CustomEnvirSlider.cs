/*
 * Slider subclass that adds no members; its constructor does no work beyond the base.
 */
using Android.App;
using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;
using Java.Lang;
using Xamarin.Forms;

namespace EarPhone
{
    public class CustomEnvirSlider : Slider
    {

        public CustomEnvirSlider()
        {

        }
    }
}
