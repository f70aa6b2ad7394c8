// Stand-in for the circle image library (ImageCircle.Forms.Plugin), which no registry serves here:
// an Image that carries its border settings, and the Android renderer's Init. With no renderer
// to draw it, the border is only kept.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    public class CircleImage : Image
    {
        public static readonly BindableProperty BorderColorProperty = BindableProperty.Create(nameof(BorderColor), typeof(Color), typeof(CircleImage), Color.Default);
        public Color BorderColor
        {
            get { return (Color)GetValue(BorderColorProperty); }
            set { SetValue(BorderColorProperty, value); }
        }

        public static readonly BindableProperty BorderThicknessProperty = BindableProperty.Create(nameof(BorderThickness), typeof(float), typeof(CircleImage), 0f);
        public float BorderThickness
        {
            get { return (float)GetValue(BorderThicknessProperty); }
            set { SetValue(BorderThicknessProperty, value); }
        }
    }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer
    {
        /// <summary>
        /// Keeps the renderer from being linked away on a device; nothing to do here.
        /// </summary>
        public static void Init()
        {
        }
    }
}
