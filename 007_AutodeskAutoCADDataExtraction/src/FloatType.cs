/*
 * Bit flags marking a floating-point value as a distance, angle or scale factor; their values
 * equal the FloatType bits of PropertyFlags.
 */
using System;

using Autodesk.AutoCAD.DatabaseServices;

namespace Autodesk.AutoCAD.DataExtraction
{
	[Flags]
	enum FloatType
	{
		None = 0x0000,
		Distance = 0x0100,
		Angle = 0x0200,
		ScaleFactor = 0x0400
	}
}
