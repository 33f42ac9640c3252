/*
 * Runs a feature in a fixed order: load and validate the startup environment, set the UI culture,
 * check the subclass's prerequisites, build the environment, call the OnStartUpEnvironmentBuilt
 * hook, then run LaunchImp. The LaunchResult value becomes the returned int, 0 or 1. StartupEnv
 * must be set before Launch is called.
 */
namespace Autodesk.AutoCAD.ValraTro
{
    public abstract class FeatureLauncher
    {
        public StartupEnvironment StartupEnv { get; set; }

        public int Launch()
        {
            // A failed validation aborts only when ForceExit is true; otherwise the launch goes
            // on.
            if (!StartupEnv.LoadAndValidate() && StartupEnv.ForceExit)
            {
                return (int)LaunchResult.Failed;
            }

            StartupEnv.SetupUICulture();

            if (!CheckPrerequisite())
            {
                return (int)LaunchResult.Failed;
            }

            StartupEnv.BuildEnvironment();

            OnStartUpEnvironmentBuilt();

            return (int)LaunchImp();
        }

        protected virtual void OnStartUpEnvironmentBuilt() { }
        protected abstract bool CheckPrerequisite();

        protected enum LaunchResult
        {
            Succeeded = 0,
            Failed = 1
        }

        protected abstract LaunchResult LaunchImp();
    }
}
