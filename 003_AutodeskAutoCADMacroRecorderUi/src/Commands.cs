namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// The recorder UI's command-side helpers.
    /// </summary>
    public static class Commands
    {
        /// <summary>True while the playback cursor is shown.</summary>
        public static bool PlaybackCursorShown { get; private set; }

        /// <summary>Shows the playback cursor while a macro plays, and the normal one again after.</summary>
        public static void SetCursorBitmapWhilePlayingback(bool playing)
        {
            PlaybackCursorShown = playing;
        }
    }
}
