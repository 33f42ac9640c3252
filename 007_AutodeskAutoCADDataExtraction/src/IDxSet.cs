/*
 * An ICollection extended with Add and Remove that return bool, plus Clear.
 */
using System.Collections;

namespace Autodesk.AutoCAD.DataExtraction
{
	public interface IDxSet : System.Collections.ICollection
	{
		bool Add(object item);
		bool Remove(object item);
		void Clear();
	}
}
