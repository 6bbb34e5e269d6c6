namespace Sollavo.TalvelixAdminTool32.Properties
{
    using System.Drawing;
    using System.Resources;

    /// <summary>
    /// The images in Resources.resx (blank placeholders).
    /// </summary>
    internal static class Resources
    {
        private static ResourceManager s_resourceManager;

        internal static ResourceManager ResourceManager
        {
            get
            {
                return s_resourceManager ?? (s_resourceManager = new ResourceManager("Sollavo.TalvelixAdminTool32.Properties.Resources", typeof(Resources).Assembly));
            }
        }

        internal static Bitmap Preferences { get { return (Bitmap)ResourceManager.GetObject("Preferences"); } }
        internal static Bitmap Earth { get { return (Bitmap)ResourceManager.GetObject("Earth"); } }
        internal static Bitmap Addin { get { return (Bitmap)ResourceManager.GetObject("Addin"); } }
        internal static Bitmap LivePerson { get { return (Bitmap)ResourceManager.GetObject("LivePerson"); } }
        internal static Bitmap Searching { get { return (Bitmap)ResourceManager.GetObject("Searching"); } }
    }
}
