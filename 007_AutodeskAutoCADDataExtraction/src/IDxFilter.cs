namespace Autodesk.AutoCAD.DataExtraction
{
	/// <summary>
	/// IDxFilter provides an interface for filtering data
	/// </summary>
	public interface IDxFilter
	{
		bool IsOk(object item);
	}
}
