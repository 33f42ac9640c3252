// Part 002 example (a C# script for Mono's csharp, run in the build's bin folder; see the README):
//   csharp -r:./Host.exe -r:./ExportLayout.dll ../../002_Autodesk/example.csx
using Autodesk.AutoCAD.DatabaseServices;
using Autodesk.AutoCAD.ExportLayout;
using Autodesk.AutoCAD.ExportLayout.Wrappers;
using Autodesk.AutoCAD.Geometry;
using Autodesk.AutoCAD.Runtime;
Hosting.Host.Load(typeof(ExportLayoutManagedCppApplication).Assembly);
print("initialized: " + Module1.ExportLayoutInitialized);
var db = new Database(true, true);
var text = new MText { Location = new Point3d(0, 10, 0), Width = 5, Height = 4, ColumnType = ColumnType.StaticColumns, ColumnCount = 2, ColumnGutter = 1 };
var boundary = new Line(new Point3d(0, 0, 0), new Point3d(20, 20, 0));
print("extents: " + GeometricExtentsCalculator.GetGeometricExtents(text));
var trimmer = new Trimmer();
trimmer.CheckContainment(text, boundary);
print("inside: " + trimmer.EntityCompletelyInside);
var helper = new DatabaseHelper(db);
helper.CDynDisplayMode = 70000;
print("CDynDisplayMode: " + helper.CDynDisplayMode);
var native = new DimAssoc();
var assocId = db.AddDBObject(native);
var assoc = (DimensionAssociation)RXObject.Create(native.UnmanagedObject, false);
assoc.SetAssocFlag(DimensionAssociationFlags.SecondPointReference, true);
print("flags: " + assoc.AssocFlags);
