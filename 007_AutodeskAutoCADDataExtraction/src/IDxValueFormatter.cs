/*
 * Value formatting contracts; the real-number variant can also parse a string back.
 */
namespace Autodesk.AutoCAD.DataExtraction
{
	public interface IDxValueFormatter
	{
		object Format(object val);
	}

	interface IDxRealFormatter
		: IDxValueFormatter
	{
		object UnFormat(string val);
	}
}
