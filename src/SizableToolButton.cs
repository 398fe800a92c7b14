using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace Orthogonal.TagCommon
{
    /// <summary>
    /// A toolbar button that supports screen Dpi resizing.
    /// </summary>
    public class SizableToolButton : ToolStripButton
    {
        private System.Drawing.Icon icon;

        /// <summary>
        /// Gets or sets the icon to be used.
        /// </summary>
        [Browsable(false)]
        public System.Drawing.Icon Icon
        {
            get { return icon; }
            set {
                icon = value;
                // Setting either property rebuilds the image at once. A null icon clears it.
                ApplyImage();
            }
        }

        private ToolButtonSize buttonSize = ToolButtonSize.Small;

        /// <summary>
        /// Gets or sets the size of the toolbar button.
        /// </summary>
        [Browsable(false)]
        public ToolButtonSize ButtonSize
        {
            get { return buttonSize; }
            set {
                buttonSize = value;
                ApplyImage();
            }
        }

        private void ApplyImage()
        {
            if (icon == null)
            {
                this.Image = null;
            }
            else
            {
                // The enum's numeric value is used as the pixel edge of a square image.
                int sz = (int)buttonSize;

                // This picks the icon image closest to sz by sz and converts it to a new Bitmap on
                // each call; the sized Icon is only a step and is disposed.
                using (Icon sized = new Icon(icon, sz, sz))
                    this.Image = sized.ToBitmap();
            }
        }

    }
}
