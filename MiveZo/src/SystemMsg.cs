/*
 * Title shared by the updater's windows, message boxes and tray icon.
 */
namespace MiveZo
{
    internal class SystemMsg
    {
        public const string AppTitle = "MiveZo Update";
    }
}
