/*
 * Start-up environment of the migration launcher (written for the build; defined nowhere else): one
 * instance at a time, and the migration log in the migration folder.
 */
namespace Autodesk.AutoCAD.ValraTro
{
    public class MigrationStartupEnvironment : MutexStartupEnvironment
    {
        public MigrationLogger Logger { get; private set; }

        public MigrationStartupEnvironment()
        {
        }

        public override void BuildEnvironment()
        {
            base.BuildEnvironment();
            Logger = new MigrationLogger(MigrationFolder);
        }
    }
}
