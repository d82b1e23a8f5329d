using System.Drawing;
using System.Globalization;
using System.Resources;

namespace Ralnovex.Agent.Service.Controller.Properties
{
    /// <summary>
    /// The images the forms show, from Properties/Resources.resx (blank placeholders for the
    /// product art).
    /// </summary>
    internal static class Resources
    {
        internal static ResourceManager ResourceManager { get; } = new ResourceManager("Ralnovex.Agent.Service.Controller.Properties.Resources", typeof(Resources).Assembly);

        internal static CultureInfo Culture { get; set; }

        internal static Bitmap Ralnovex_Logo_Large1 => (Bitmap)ResourceManager.GetObject("Ralnovex_Logo_Large1", Culture);

        internal static Bitmap _lock => (Bitmap)ResourceManager.GetObject("lock", Culture);
    }
}
