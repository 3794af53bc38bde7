/*
 * Keeps window placement in application settings as JSON through the static ScreenList, which
 * every form shares. A form's Tag holds its entry, which RememberScreenState updates before the
 * whole list is written back to settings and saved.
 */
using Newtonsoft.Json;
using DraleRel.Models.SetupSpesificModels;
using DraleRel.Properties;
using System.Drawing;

namespace DraleRel.Handlers
{
    public class ScreenSetupHandler
    {
        public static List<ScreenAndPositionModel> ScreenList { get; set; } = new List<ScreenAndPositionModel>();

        public static void ScreenListDeAndSerialize(bool serialize)
        {
            if (serialize)
            {
                Settings.Default.ScreensLocation = JsonConvert.SerializeObject(ScreenList);
                Settings.Default.Save();
            }
            else
            {
                // Loading replaces ScreenList outright, so unsaved in-memory changes are lost.
                ScreenList = JsonConvert.DeserializeObject<List<ScreenAndPositionModel>>(Settings.Default.ScreensLocation);
                // Keeps ScreenList non-null for callers when the setting holds no list.
                if (ScreenList == null)
                {
                    ScreenList = new List<ScreenAndPositionModel>();
                }
            }

        }

        public static void RememberScreenState(Form f)
        {
            // The form's Tag must be a ScreenAndPositionModel. Its changes reach settings only if
            // it is an element of ScreenList.
            ScreenAndPositionModel model = (ScreenAndPositionModel)f.Tag;
            // Minimized forms are skipped so the last normal or maximized placement stays saved.
            if (f.WindowState == FormWindowState.Minimized)
                return;

            model.ScreenLocation = f.Location;
            model.ScreenSize = f.Size;
            model.ScreenWindowState = f.WindowState;

            ScreenListDeAndSerialize(serialize: true);
        }

    }
}
