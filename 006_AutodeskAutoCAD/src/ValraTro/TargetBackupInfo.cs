/*
 * Records one backup attempt: the target and backup locations, plus flags for success and for a
 * backup that already existed, all set by callers.
 */
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ValraTro
{
    public class TargetBackupInfo
    {
        public string TargetLocation
        {
            get;
            set;
        }

        public string BackupLocation
        {
            get;
            set;
        }

        public bool BackupSucceeded
        {
            get;
            set;
        }

        public bool BackupAlreadyExists
        {
            get;
            set;
        }

        /// <summary>
        /// Starts with empty strings rather than null, so the locations can be read before they are
        /// set.
        /// </summary>
        public TargetBackupInfo()
        {
            this.TargetLocation = string.Empty;
            this.BackupLocation = string.Empty;
            this.BackupAlreadyExists = false;
            this.BackupSucceeded = false;
        }
    }
}
