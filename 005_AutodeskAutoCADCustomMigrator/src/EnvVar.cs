/*
 * Keeps a table of named path variables in raw and expanded form and converts paths to and from
 * %NAME% notation. Add expands a new value against the variables already stored. Expand replaces
 * tokens with expanded values, and Encode does the reverse using a lookup built lazily.
 * StringDictionary keys ignore case, so ROOT and root are the same variable.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Collections.Specialized;

namespace Autodesk.AutoCAD.CustomMigrator
{
	public class EnvVar
	{
		private class CompareStringByLen : IComparer
		{
			public int Compare(object x, object y) 
			{
				return ((string)y).Length-((string)x).Length;
			}
		}

		private StringDictionary m_EnvVars = new StringDictionary();
		private StringDictionary m_EnvVals = new StringDictionary();
		/// <summary>
		/// Maps each expanded value back to its name for Encode. Add clears it, so Encode rebuilds
		/// it on the next call.
		/// </summary>
		private StringDictionary m_RevVals = new StringDictionary();
		private string[] m_Vals;

		public EnvVar()
		{
		}

		/// <summary>
		/// Add a new variable to keep track of. 
		/// If the Key already exists, the Val will be updated when bOverwrite is set.
		/// </summary>

		public string Add(string sKey, string sValue, bool bOverwrite)
		{
			if (sKey == null || sValue == null || sKey.Length < 1 || sValue.Length < 1)
				return null;

			m_RevVals.Clear();

			try
			{
				m_EnvVars.Add(   sKey, sValue       );
				m_EnvVals.Add(   sKey, Expand(sValue));
			}
			catch
			{
				// StringDictionary.Add throws on a duplicate key. The existing entry is replaced
				// only when bOverwrite is set; otherwise the old expanded value is returned.
				if (bOverwrite)
				{
					m_EnvVars[sKey] = sValue;
					m_EnvVals[sKey] = Expand(sValue);
				}
			}

			return m_EnvVals[sKey];
		}

		/// <summary>
		/// Get the value of the key without expansion and encoding.
		/// </summary>

		public string GetVariable(string sKey)
		{
			return m_EnvVars[sKey];
		}

		/// <summary>
		/// Get the value of the key after expansion.
		/// </summary>
		public string GetValue(string sKey)
		{
			return m_EnvVals[sKey];
		}

		/// <summary>
		/// Get the keys. 
		/// </summary>
		public ICollection GetKeys()
		{
			return m_EnvVals.Keys;
		}

		private static string ExpandingUsingDict(string sVal, StringDictionary Dict)
		{
			if (sVal == null)
				return null;

			int nBeg = sVal.IndexOf("%");
			// A token needs at least one character between its percent signs, so "%%" is never
			// looked up.
			while (nBeg != -1 && (nBeg+2 < sVal.Length))
			{
				int nEnd = sVal.IndexOf("%", nBeg+2);
				if (nEnd == -1)
					break;

				string sKey = sVal.Substring(nBeg+1, nEnd-nBeg-1);
				string sVal2 = Dict[sKey];

				if (sVal2 != null)
				{
					sVal = sVal.Replace("%" + sKey + "%", sVal2);
					nBeg = sVal.IndexOf("%");

					//remove repeated slashes "\\" as they may cause file-path error.
					int index = -1;
					if (sVal.Length > 2)
					{
						// The search starts at index 2, so a leading "\\" of a network path
						// survives. For example, ROOT = "C:\App\" turns "%ROOT%\Sup" into
						// "C:\App\\Sup" and then into "C:\App\Sup".
						index = sVal.IndexOf(@"\\", 2);
					}					
					while (index > -1)
					{
						sVal = sVal.Remove(index, 1);;
						index = sVal.IndexOf(@"\\", 2);;
					}
				}
				else
				{
					// An unknown name is left in place, and the search moves on to the next
					// percent sign, which is this token's closing one.
					nBeg = sVal.IndexOf("%", nBeg+1);
				}
			}
			
			return sVal;
		}

        public string Expand(string sVal)
        {
            return ExpandingUsingDict(sVal, m_EnvVals);
        }

		public string Encode(string sValue)
		{
			int i=0, j;

			if (m_RevVals.Count == 0)
			{
				m_RevVals = new StringDictionary();
				m_Vals    = new string[m_EnvVals.Count];

				foreach (string key in m_EnvVals.Keys)
				{
					// If two names have the same expanded value, the name written last wins.
					m_RevVals[m_EnvVals[key]] = key;
					m_Vals[i++] = m_EnvVals[key];
				}

				// Longest values come first. With APP = C:\App and SUP = C:\App\Sup, the path
				// C:\App\Sup\a.lin becomes %SUP%\a.lin, not %APP%\Sup\a.lin.
				Array.Sort(m_Vals, new CompareStringByLen());
			}

			CompareInfo cmpInfo = System.Globalization.CompareInfo.GetCompareInfo(System.Threading.Thread.CurrentThread.CurrentUICulture.LCID);

			for (i=0; i<m_Vals.Length; i++)
			{
				// Matching ignores case and follows the current UI culture's comparison rules.
				while ((j = cmpInfo.IndexOf(sValue, m_Vals[i], 0, System.Globalization.CompareOptions.IgnoreCase)) >= 0)
				{
					sValue = sValue.Substring(0, j) +
							 "%" + m_RevVals[m_Vals[i]] + "%" +
							 sValue.Substring(j + m_Vals[i].Length);
				}
			}

			return sValue;
		}

		public bool IsProductFolder(string path)
		{
			// A value can match anywhere in the path, not only as a prefix; case is ignored.
			foreach (string key in m_EnvVals.Keys)
			{
				if (path.IndexOf(m_EnvVals[key], StringComparison.InvariantCultureIgnoreCase)>=0)
				{
					return true;
				}
			}
			return false;
		}


		public override string ToString()
		{
			string s = "";
			foreach (string key in m_EnvVars.Keys)
				if (m_EnvVars[key] != m_EnvVals[key])
					s += key + " = " + m_EnvVars[key] + " = " + m_EnvVals[key] + '\n';
				else
					s += key + " = " + m_EnvVars[key] + '\n';
			return s;
		}


	}
}
