using System.Globalization;
using Autodesk.AutoCAD.ApplicationServices;
using Autodesk.AutoCAD.MacroRecorder;
using Application = Autodesk.AutoCAD.ApplicationServices.Core.Application;

namespace Autodesk.AutoCAD.MacroRecorderUi
{
    /// <summary>
    /// The recorder UI's data for one document: its record and play states, and the unit variables
    /// the tree's values are shown in.
    /// </summary>
    public class UIDocData
    {
        private readonly Document m_doc;

        public UIDocData(Document doc)
        {
            m_doc = doc;
            UnitVars = UnitVariables.FromSystem();
        }

        /// <summary>Follows the recorder's state for this document (Idle without a recorder).</summary>
        public RecordingMode Mode
        {
            get
            {
                RecorderServices services = RecorderServices.Instance();
                if (services == null) return RecordingMode.Idle;
                switch (services.GetDocumentData(m_doc).MacroRecorder.State)
                {
                    case RecorderState.Recording: return RecordingMode.Recording;
                    case RecorderState.Playing: return RecordingMode.Playback;
                    default: return RecordingMode.Idle;
                }
            }
        }

        /// <summary>The state the panel shows for this document: record or play state, else the idle one.</summary>
        public UIDisplayState DisplayState
        {
            get
            {
                switch (Mode)
                {
                    case RecordingMode.Recording: return RecordDisplayState;
                    case RecordingMode.Playback: return PlayDisplayState;
                    default: return UiServices.Instance()?.CurrentIdleDisplayState ?? UIDisplayState.NullState;
                }
            }
        }

        public UIDisplayState PlayDisplayState { get; set; } = UIDisplayState.NullState;
        public UIDisplayState RecordDisplayState { get; set; } = UIDisplayState.NullState;
        public UnitVariables UnitVars { get; }
    }

    /// <summary>
    /// The unit system variables as last seen (their ToString() values).
    /// </summary>
    public class UnitVariables
    {
        public string AngBase { get; set; }
        public string LUnits { get; set; }
        public string LuPrec { get; set; }
        public string AUnits { get; set; }
        public string AuPrec { get; set; }
        public string AngDir { get; set; }
        public string UnitMode { get; set; }

        internal static UnitVariables FromSystem()
        {
            return new UnitVariables
            {
                AngBase = Application.GetSystemVariable("ANGBASE").ToString(),
                LUnits = Application.GetSystemVariable("LUNITS").ToString(),
                LuPrec = Application.GetSystemVariable("LUPREC").ToString(),
                AUnits = Application.GetSystemVariable("AUNITS").ToString(),
                AuPrec = Application.GetSystemVariable("AUPREC").ToString(),
                AngDir = Application.GetSystemVariable("ANGDIR").ToString(),
                UnitMode = Application.GetSystemVariable("UNITMODE").ToString()
            };
        }

        /// <summary>
        /// Shows the numbers of a recorded point ("1,2.5") or real ("2.5") with LUPREC decimals, in
        /// scientific form when LUNITS is 1; other input (words, whole numbers) stays as it is.
        /// </summary>
        internal string FormatInput(string input)
        {
            int prec;
            if (!int.TryParse(LuPrec, out prec)) prec = 4;
            string format = (LUnits == "1" ? "E" : "F") + prec;
            string[] parts = input.Split(',');
            for (int i = 0; i < parts.Length; i++)
            {
                double value;
                if ((parts.Length > 1 || parts[i].Contains(".")) && double.TryParse(parts[i], NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    parts[i] = value.ToString(format, CultureInfo.InvariantCulture);
                }
            }
            return string.Join(",", parts);
        }
    }
}
