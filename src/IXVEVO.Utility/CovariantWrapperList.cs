using System;
using System.Collections;
using System.Collections.Generic;

namespace IXVEVO.Utility
{
	/// <summary>
	/// This class allows you to circumvent the problem with covariance by 
	/// wrapping a list of one type in a list of another type so long as a 
	/// cast is possible from a TFrom to TTo.
	/// </summary>
	/// <typeparam name="TTo">The type of object to expose to the consumer.</typeparam>
	/// <typeparam name="TFrom">The type of object that the client expects to operate with.</typeparam>
	[Serializable]
	public class CovariantWrapperList<TTo, TFrom> : IList<TTo>, IList, ICollection where TTo : class where TFrom : class
	{
		/// <summary>
		/// The wrapped list is held by reference, not copied, so a change made through either one
		/// is seen by both.
		/// </summary>
		private IList<TFrom> m_RealList;


		/// <summary>
		/// Initializes a new instance of the <see cref="CovariantWrapperList&lt;TTo, TFrom&gt;"/> class.
		/// </summary>
		/// <param name="realList">The real list.</param>
		public CovariantWrapperList(IList<TFrom> realList)
		{
			m_RealList = realList;
		}


		/// <summary>
		/// A null item passes through as null; only a non-null item of the wrong type throws.
		/// </summary>
		private static TTo Cast(TFrom item)
		{
			TTo castItem = item as TTo;

			if (castItem == null && item != null)
			{
				throw new HPArgumentException(string.Format("Unable to cast object from '{0}' to '{1}'", typeof(TFrom).FullName, typeof(TTo).FullName));
			}

			return castItem;
		}


		private static TFrom Cast(TTo item)
		{
			TFrom castItem = item as TFrom;

			if (castItem == null && item != null)
			{
				throw new HPArgumentException(string.Format("Unable to cast object from '{0}' to '{1}'", typeof(TTo).FullName, typeof(TFrom).FullName));
			}

			return castItem;
		}

		#region IList<TTo> Members


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public int IndexOf(TTo item)
		{
			return m_RealList.IndexOf(Cast(item));
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public void Insert(int index, TTo item)
		{
			m_RealList.Insert(index, Cast(item));
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public void RemoveAt(int index)
		{
			m_RealList.RemoveAt(index);
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public TTo this[int index]
		{
			get
			{
				return Cast(m_RealList[index]);
			}
			set
			{
				m_RealList[index] = Cast(value);
			}
		}

		#endregion


		#region ICollection<TTo> Members


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public void Add(TTo item)
		{
			m_RealList.Add(Cast(item));
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public void Clear()
		{
			m_RealList.Clear();
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public bool Contains(TTo item)
		{
			return m_RealList.Contains(Cast(item));
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public void CopyTo(TTo[] array, int arrayIndex)
		{
			// No bounds check is made: an array that is too short throws partway, after the
			// leading items have been written.
			foreach (TFrom item in m_RealList)
			{
				array[arrayIndex++] = Cast(item);
			}
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public int Count
		{
			get
			{
				return m_RealList.Count;
			}
		}

		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public bool IsReadOnly
		{
			get
			{
				return m_RealList.IsReadOnly;
			}
		}


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public bool Remove(TTo item)
		{
			return m_RealList.Remove(Cast(item));
		}

		#endregion


		#region IEnumerable<TTo> Members


		/// <summary>
		/// See the official .NET Framework Class Library documentation.
		/// </summary>
		public IEnumerator<TTo> GetEnumerator()
		{
			// Items are cast one at a time as Current is read, so a wrong-typed item fails only
			// when the enumeration reaches it.
			return new CovariantWrapperListEnumerator(m_RealList.GetEnumerator());
		}

		#endregion


		private class CovariantWrapperListEnumerator : IEnumerator<TTo>
		{
			private IEnumerator<TFrom> m_RealEnumerator;

			public CovariantWrapperListEnumerator(IEnumerator<TFrom> realEnumerator)
			{
				m_RealEnumerator = realEnumerator;
			}


			#region IEnumerator<TTo> Members

			public TTo Current
			{
				get
				{
					return Cast(m_RealEnumerator.Current);
				}
			}

			#endregion

			#region IDisposable Members

			public void Dispose()
			{
				m_RealEnumerator.Dispose();
			}

			#endregion

			#region IEnumerator Members

			/// <summary>
			/// The non-generic Current returns the wrapped item without casting it to TTo.
			/// </summary>
			object IEnumerator.Current
			{
				get
				{
					return m_RealEnumerator.Current;
				}
			}


			public bool MoveNext()
			{
				return m_RealEnumerator.MoveNext();
			}


			public void Reset()
			{
				m_RealEnumerator.Reset();
			}

			#endregion
		}


		#region IEnumerable Members

		/// <summary>
		/// Enumerates the wrapped list directly, so items come back as TFrom without the TTo check.
		/// </summary>
		IEnumerator IEnumerable.GetEnumerator()
		{
			return m_RealList.GetEnumerator();
		}

		#endregion


		#region IList Members

        /// <summary>
        /// The non-generic members cast with (TFrom), so a wrong type throws InvalidCastException
        /// rather than HPArgumentException. The returned index is Count - 1, the new item's
        /// position when the wrapped list appends at the end.
        /// </summary>
        int IList.Add(object value)
        {
        	m_RealList.Add((TFrom) value);
        	return m_RealList.Count - 1;
        }

        void IList.Clear()
        {
        	m_RealList.Clear();
        }

        bool IList.Contains(object value)
        {
        	return m_RealList.Contains((TFrom) value);
        }

        int IList.IndexOf(object value)
        {
        	return m_RealList.IndexOf((TFrom) value);
        }

        void IList.Insert(int index, object value)
        {
        	m_RealList.Insert(index, (TFrom) value);
        }

        /// <summary>
        /// Reported as false whatever the wrapped list is.
        /// </summary>
        bool IList.IsFixedSize
        {
        	get { return false; }
        }

        bool IList.IsReadOnly
        {
        	get { return m_RealList.IsReadOnly; }
        }

        void IList.Remove(object value)
        {
        	m_RealList.Remove((TFrom) value);
        }

        void IList.RemoveAt(int index)
        {
        	m_RealList.RemoveAt(index);
        }

        /// <summary>
        /// The getter returns the raw TFrom item; the setter casts with (TFrom).
        /// </summary>
        object IList.this[int index]
        {
        	get { return m_RealList[index]; }
        	set { m_RealList[index] = (TFrom) value; }
        }

		#endregion


		#region ICollection Members

        void ICollection.CopyTo(Array array, int index)
        {
        	throw new HPNotImplementedException("The method or operation is not implemented.");
        }

        int ICollection.Count
        {
        	get { return m_RealList.Count; }
        }

        bool ICollection.IsSynchronized
        {
        	get { throw new HPNotImplementedException("The method or operation is not implemented."); }
        }

        object ICollection.SyncRoot
        {
        	get { throw new HPNotImplementedException("The method or operation is not implemented."); }
        }

		#endregion
	}
}
