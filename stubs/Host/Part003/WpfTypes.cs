// Stand-in for the one WPF type part 003's signatures need at run time where the framework lacks WPF (Mono has
// no PresentationFramework): when part 003 (MacroRecorderUi) fails to load PresentationFramework, an in-memory
// assembly of that name with an empty System.Windows.Controls.ContextMenu class takes its place, so its UI nodes,
// which implement an interface naming ContextMenu (IUiNode), can load. Other assemblies are left alone; where WPF
// is installed this never runs.
using System;
using System.Reflection;
using System.Reflection.Emit;

namespace System.Runtime.CompilerServices
{
	[AttributeUsage(AttributeTargets.Method)]
	internal sealed class ModuleInitializerAttribute : Attribute { }
}

namespace Hosting
{
	static class WpfTypes
	{
		static Assembly standIn;

		[System.Runtime.CompilerServices.ModuleInitializer]
		internal static void Register() => AppDomain.CurrentDomain.AssemblyResolve += Resolve;

		static Assembly Resolve(object sender, ResolveEventArgs e)
		{
			if (new AssemblyName(e.Name).Name != "PresentationFramework" || e.RequestingAssembly?.GetName().Name != "MacroRecorderUi") return null;
			if (standIn == null)
			{
				var asm = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("PresentationFramework") { Version = new Version(4, 0, 0, 0) }, AssemblyBuilderAccess.Run);
				asm.DefineDynamicModule("PresentationFramework").DefineType("System.Windows.Controls.ContextMenu", TypeAttributes.Public | TypeAttributes.Class).CreateType();
				standIn = asm;
			}
			return standIn;
		}
	}
}
