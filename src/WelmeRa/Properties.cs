/*
 * Wraps a Hashtable and sets a public dirty flag whenever a write may have changed its contents;
 * nothing here clears the flag. Most accessors first call CheckUsage, which has an empty body.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using WelmeRa;
using System.Reflection;

namespace WelmeRa
{
	public class Properties
	{
		public bool dirty { get; set; }
		protected Hashtable m_oHashtable = new Hashtable();

		/// <summary>
		/// Calls to this method, including their argument evaluation such as
		/// MethodBase.GetCurrentMethod, are removed unless DEBUG is defined.
		/// </summary>
		[System.Diagnostics.Conditional("DEBUG")]
		public void CheckUsage( string sFunction, object oKey = null )
		{
		}

		/// <summary>
		/// Returns the live table, so writes made through it bypass the dirty flag.
		/// </summary>
		public Hashtable GetHashtable()
		{
			CheckUsage(MethodBase.GetCurrentMethod().Name);
			return m_oHashtable;
		}

		/// <summary>
		/// Replaces the table by reference without setting dirty.
		/// </summary>
		public void SetHashtable( Hashtable oHashtable )
		{
			m_oHashtable = oHashtable;
		}

		public object this[object key]
		{
		    get
			{
				CheckUsage(MethodBase.GetCurrentMethod().Name,key);
				return m_oHashtable[key];
			}

		    set
			{
				CheckUsage(MethodBase.GetCurrentMethod().Name,key);
				// != on object compares references, so storing a new boxed 5 over an old boxed 5
				// still sets dirty.
				if(m_oHashtable[key] != value)
				{
		        	dirty = true;
		        	m_oHashtable[key] = value;
				}
		    }
		}

		public ICollection Keys
		{
			get
			{
				CheckUsage(MethodBase.GetCurrentMethod().Name);
				return m_oHashtable.Keys;
			}
		}

		public void Add( object key, object value )
		{
			CheckUsage(MethodBase.GetCurrentMethod().Name,key);
			// Hashtable.Add throws on a duplicate key, so dirty stays unchanged then.
			m_oHashtable.Add(key,value);

			dirty = true;
		}

		public void Clear()
		{
			CheckUsage(MethodBase.GetCurrentMethod().Name);

			// ORs rather than assigns, so clearing an empty table keeps an earlier dirty flag.
			dirty |= (m_oHashtable.Count > 0);

			m_oHashtable.Clear();
		}

		public bool ContainsKey( object key )
		{
			CheckUsage(MethodBase.GetCurrentMethod().Name,key);
			return m_oHashtable.ContainsKey(key);
		}

		public void Remove( object key )
		{
			CheckUsage(MethodBase.GetCurrentMethod().Name,key);

			// dirty is set even when the key was absent.
			m_oHashtable.Remove(key);

			dirty = true;
		}

		public IDictionaryEnumerator GetEnumerator()
		{
			CheckUsage(MethodBase.GetCurrentMethod().Name);
			return m_oHashtable.GetEnumerator();
		}
    }
}
