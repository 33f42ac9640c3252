/*
 * AutoCAD calls Initialize on load and Terminate at shutdown; each forwards to Module1's native
 * setup or teardown.
 */
using System.Runtime;
using Autodesk.AutoCAD.Runtime;

namespace Autodesk.AutoCAD.ExportLayout
{
    public class ExportLayoutManagedCppApplication : IExtensionApplication
    {
        public virtual void Initialize()
        {
            Module1.InitializeApplication();
        }

        public virtual void Terminate()
        {
            Module1.UninitializeApplication();
        }
    }
}
