/*
 * Sets up the ribbon when Revit starts: one panel and one push button, both titled from the
 * settings texts, with the button running AnchorCommand from this assembly.
 */
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Autodesk.Revit.UI;

namespace torderel
{
    /// <summary>
    /// The add-in as Revit starts it: the language and region of the settings file, and one ribbon
    /// button for the anchor command.
    /// </summary>
    public class App : IExternalApplication
    {
        /// <summary>
        /// These static initialisers read AnchorSettings.Instance, so the settings file is loaded
        /// by the first use of App.
        /// </summary>
        public static string Lang = AnchorSettings.Instance.Lang;

        public static string Region = AnchorSettings.Instance.Region;

        public Result OnStartup(UIControlledApplication application)
        {
            RibbonPanel panel = application.CreateRibbonPanel(AnchorSettings.Instance.Strings["STR_TITLE"]);
            PushButtonData button = new PushButtonData("torderelAnchors", AnchorSettings.Instance.Strings["STR_TITLE"], typeof(App).Assembly.Location, typeof(AnchorCommand).FullName);
            // One embedded bitmap, converted once, serves as both the large and the small image.
            button.LargeImage = GetImageSource(Properties.Resources.anchor);
            button.Image = button.LargeImage;
            button.ToolTip = AnchorSettings.Instance.Strings["STR_PICK_WALLS"];
            panel.AddItem(button);
            return Result.Succeeded;
        }

        public Result OnShutdown(UIControlledApplication application)
        {
            return Result.Succeeded;
        }

        private static ImageSource GetImageSource(System.Drawing.Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Png);
                // Save leaves the stream at its end, and rewinding lets the image read the PNG
                // from the start.
                stream.Position = 0;
                BitmapImage image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole stream during EndInit, so the image still works after the
                // using block disposes the stream.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = stream;
                image.EndInit();
                return image;
            }
        }
    }
}
