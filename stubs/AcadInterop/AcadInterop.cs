// Stand-in for the CAD program's COM type library (namespaces Autodesk.AutoCAD.Interop and .Interop.Common).
// Part 011 imports both and calls nothing of them, so they are declared empty. This file is compiled into part 011
// (an empty namespace exists only in the assembly whose source declares it); it is kept out of Host.exe, where a
// namespace Autodesk.AutoCAD.Interop would hide the class Autodesk.AutoCAD.Runtime.Interop that part 002 calls.
namespace Autodesk.AutoCAD.Interop { }
namespace Autodesk.AutoCAD.Interop.Common { }
