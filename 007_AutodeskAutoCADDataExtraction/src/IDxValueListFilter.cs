/*
 * A filter that also keeps a list of values it can add, remove, look up and count.
 */
using System.Collections;

namespace Autodesk.AutoCAD.DataExtraction
{
	interface IDxValueListFilter: IDxFilter, IEnumerable {
		bool ValuesAreOk { get;set;}
		bool Contains(object val);
		void Add(object val);
		void Remove(object val);
		void Clear();
		int Count { get;}
	}
}
