/*
 * Bit flags that choose which drawing types the wizard lists.
 */
using System;

namespace Autodesk.AutoCAD.DataExtraction
{
	[Flags]
	public enum DisplayOptions
	{
		None = 0,
		Block = 1,
		NonBlock = 2,
		BlockWithoutAttribute = 4,
		DisplayUsedTypesOnly = 8,
		IncludeCurrentDrawing = 16
	}
}
