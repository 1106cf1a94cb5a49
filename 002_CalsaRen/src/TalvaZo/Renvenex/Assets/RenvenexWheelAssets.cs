/*
 * Supplies the rotary switch overlays of a wheel model, identified by its product id. Every
 * overlay property returns one BitmapImage, which the private Placeholder getter loads on first
 * use and keeps in a static field. All instances and all properties therefore hand out the same
 * object.
 */
using System;
using System.Windows.Media.Imaging;

namespace TalvaZo.Renvenex.Assets
{
    /// <summary>
    /// The rotary switch overlay images of one wheel model. The art of every model is missing, so
    /// each overlay is the blank placeholder image shipped beside this file.
    /// </summary>
    public class RenvenexWheelAssets
    {
        /// <summary>
        /// This field is shared by every instance and stays null until an overlay is first read.
        /// </summary>
        private static BitmapImage _placeholder;

        public RenvenexWheelAssets(int productId)
        {
            ProductId = productId;
        }

        public int ProductId { get; }

        public BitmapImage LeftEncoder => Placeholder;

        public BitmapImage LeftModifierButtonPair1 => Placeholder;

        public BitmapImage LeftModifierButtonPair2 => Placeholder;

        public BitmapImage LeftModifierEncoder1 => Placeholder;

        public BitmapImage LeftModifierEncoder2 => Placeholder;

        public BitmapImage LeftModifierEncoder3 => Placeholder;

        public BitmapImage LeftModifierEncoder4 => Placeholder;

        public BitmapImage LeftModifierOtherRotary => Placeholder;

        public BitmapImage LeftPositionalPermanent => Placeholder;

        public BitmapImage LeftPositionalPulsed => Placeholder;

        public BitmapImage RightEncoder => Placeholder;

        public BitmapImage RightModifierButtonPair1 => Placeholder;

        public BitmapImage RightModifierButtonPair2 => Placeholder;

        public BitmapImage RightModifierEncoder1 => Placeholder;

        public BitmapImage RightModifierEncoder2 => Placeholder;

        public BitmapImage RightModifierEncoder3 => Placeholder;

        public BitmapImage RightModifierEncoder4 => Placeholder;

        public BitmapImage RightPositionalPermanent => Placeholder;

        public BitmapImage RightPositionalPulsed => Placeholder;

        private static BitmapImage Placeholder
        {
            get
            {
                if (_placeholder == null)
                {
                    // The pack URI names a resource compiled into the CalsaRen assembly, so the
                    // image loads from inside the plugin and not from a file on disk.
                    var image = new BitmapImage(new Uri("pack://application:,,,/CalsaRen;component/src/TalvaZo/Renvenex/Assets/Placeholder.png"));
                    // A frozen image can no longer change and can be read from any thread, which
                    // lets one object serve every view that shows an overlay.
                    image.Freeze();
                    _placeholder = image;
                }
                return _placeholder;
            }
        }
    }
}
