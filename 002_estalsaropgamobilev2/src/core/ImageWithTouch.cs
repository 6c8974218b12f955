/*
 * Image control that adds a bindable CurrentLineColor property, defaulting to Color.Default, so it
 * can be set from bindings or XAML.
 */
using Xamarin.Forms;

namespace es.talsaro.pgamobile.v2.core
{
	public class ImageWithTouch : Image
	{

	public static readonly BindableProperty CurrentLineColorProperty = BindableProperty.Create<ImageWithTouch, Color>(w => w.CurrentLineColor, Color.Default);

		public Color CurrentLineColor
		{
			get { return (Color)GetValue(CurrentLineColorProperty); }
			set { SetValue(CurrentLineColorProperty, value); }
		}
	}
}
