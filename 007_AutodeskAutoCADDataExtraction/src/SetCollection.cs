/*
 * An unordered set of objects, stored as the keys of a Hashtable with null values. Enumeration,
 * Count and CopyTo all work on those keys. Two items count as the same when their Equals and
 * GetHashCode match.
 */
using System;
using System.Collections;


namespace Autodesk.AutoCAD.DataExtraction {

	public class SetCollection
		:ICollection
	{
		#region Members
		protected System.Collections.Hashtable m_items = new System.Collections.Hashtable();

		#endregion

		#region ICollection Members

		public bool IsSynchronized {
			get {
				return m_items.IsSynchronized;
			}
		}

		public int Count {
			get {
				return m_items.Count;
			}
		}

		public void CopyTo(System.Array array, int index) {
			m_items.Keys.CopyTo(array, index);
		}

		public object SyncRoot {
			get {
				return m_items.SyncRoot;
			}
		}

		#endregion

		public IEnumerator GetEnumerator() {
			return m_items.Keys.GetEnumerator();
		}

		/// <summary>
		/// A null item makes the Hashtable throw ArgumentNullException, because null cannot be a
		/// key.
		/// </summary>
		public void Add(object item) {
			// This assigns through the indexer instead of calling Hashtable.Add, so adding an item
			// that is already present changes nothing and does not throw.
			m_items[item] = null;
		}

		/// <summary>
		/// Removing an item that is not present does nothing.
		/// </summary>
		public void Remove(object item) {
			m_items.Remove(item);
		}

		public bool Contains(object item) {
			return m_items.ContainsKey(item);
		}

		public SetCollection Clone() {
			SetCollection c = new SetCollection();
			// Hashtable.Clone is shallow: the copy gets its own table, so later adds and removes
			// stay separate, but both sets share the same item objects.
			c.m_items = m_items.Clone() as System.Collections.Hashtable;
			return c;
		}

		public void Clear() {
			m_items.Clear();
		}

	}
}
