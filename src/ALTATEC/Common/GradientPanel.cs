using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;

namespace ALTATEC.Common
{
/// <summary>
/// This Panel uses a Linear Gradient behind its client area.
/// </summary>
[ToolboxBitmap(typeof(GradientPanel), "GradientPanel.gif")]
public class GradientPanel : Panel
{
    #region Construction

    /// <summary>
    /// Called when the panel has been created.
    /// </summary>
    protected override void OnCreateControl()
    {
        // SetStyle runs here rather than in a constructor, so the styles take effect only once the
        // handle exists; a panel never created never gets them.
        base.OnCreateControl();

        // Repaint on resize and do
        // all painting in WM_PAINT.
        this.SetStyle(ControlStyles.ResizeRedraw |
            ControlStyles.AllPaintingInWmPaint, true);
    }
    #endregion

    #region Painting

    /// <summary>
    /// Called when this window needs to be painted.
    /// </summary>
    /// <param name="e">Event Arguments.</param>
    protected override void OnPaint(PaintEventArgs e)
    {
        // Check there is a client area to draw.
        if (this.ClientRectangle.Width > 0)
        {
            // LinearGradientBrush throws when the rectangle has zero width or height, so both
            // checks must pass before the brush is built; a minimised or collapsed panel paints
            // nothing.
            if (this.ClientRectangle.Height > 0)
            {
                // Draw the background.
                LinearGradientBrush background =
                    new LinearGradientBrush(this.ClientRectangle,
                    initialColor, finalColor, gradientMode);

                // Filling the whole client rectangle covers everything, which is why
                // AllPaintingInWmPaint can skip the separate background erase without leaving
                // stale pixels.
                e.Graphics.FillRectangle(background,
                    this.ClientRectangle);

                // Release managed resources.
                background.Dispose();
            }
        }
    }
    #endregion

    #region Color

    // Initial color of the gradient.
    private Color initialColor = SystemColors.ControlLight;

    // Final color of the gradient.
    private Color finalColor = SystemColors.ControlDark;

    /// <summary>
    /// Gets or sets the initial color of the gradient.
    /// </summary>
    [Description("The initial colour of the gradient.")]
    [DefaultValue(typeof(Color), "ControlLight")]
    public Color InitialColor
    {
        get
        {
            return initialColor;
        }
        set
        {
            // Setting the same colour again skips the repaint, so designers and data binding can
            // reassign values without causing flicker.
            if (initialColor != value)
            {
                initialColor = value;
                ForceChange();
            }
        }
    }

    /// <summary>
    /// Gets or sets the final color of the gradient.
    /// </summary>
    [Description("The final colour of the gradient.")]
    [DefaultValue(typeof(Color), "ControlDark")]
    public Color FinalColor
    {
        get
        {
            return finalColor;
        }
        set
        {
            if (finalColor != value)
            {
                // The new colour is stored before the invalidate so the next paint uses it.
                finalColor = value;
                ForceChange();
            }
        }
    }
    #endregion

    #region Gradient

    // The direction of the gradient.
    private LinearGradientMode gradientMode =
        LinearGradientMode.ForwardDiagonal;

    /// <summary>
    /// Gets or sets the direction of the gradient.
    /// </summary>
    [Description("The direction of the gradient.")]
    [DefaultValue(typeof(LinearGradientMode),
        "ForwardDiagonal")]
    public LinearGradientMode GradientMode
    {
        get
        {
            return gradientMode;
        }
        set
        {
            // Any LinearGradientMode value is accepted; the brush reads it on the next paint.
            if (gradientMode != value)
            {
                gradientMode = value;
                ForceChange();
            }
        }
    }

    #endregion

    #region Implementation

    /// <summary>
    /// Invalidates the control so the control is repainted.
    /// Automatically called when any public property changes.
    /// </summary>
    private void ForceChange()
    {
        // Invalidate only queues a repaint, so several property changes in a row produce one
        // paint.
        this.Invalidate();
    }
    #endregion
}
}
