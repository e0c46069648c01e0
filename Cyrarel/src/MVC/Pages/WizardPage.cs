using System;
using System.Drawing;
using System.Windows.Forms;

namespace Cyrarel.MVC.Pages
{
    /// <summary>
    /// The layout every page shares: a heading, with a picture to its left when one is given, and
    /// the page's own controls below the heading.
    /// </summary>
    public class WizardPage : UserControl
    {
        protected readonly int textLeft;

        protected WizardPage(string heading, Image image = null)
        {
            Size = new Size(560, 330);
            Font = Model.DefaultFont;
            textLeft = image == null ? 15 : 100;
            if (image != null)
                Controls.Add(new PictureBox { Image = image, Location = new Point(15, 15), Size = new Size(72, 72) });
            Controls.Add(new Label { Name = "heading", Text = heading, Font = Model.HeaderFont, Location = new Point(textLeft, 15), AutoSize = true });
        }

        protected T Add<T>(T control, int top, int height) where T : Control
        {
            control.Location = new Point(textLeft, top);
            control.Size = new Size(Width - textLeft - 20, height);
            Controls.Add(control);
            return control;
        }

        protected Label AddText(string text, int top, int height)
        {
            return Add(new Label { Text = text }, top, height);
        }

        /// <summary>
        /// Runs an update on the UI thread; background workers update their page through this.
        /// </summary>
        protected void OnUiThread(Action update)
        {
            if (InvokeRequired)
                Invoke(update);
            else
                update();
        }
    }
}
