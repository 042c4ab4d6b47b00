/*
 * Keeps the ordered list of conversion sources for one converter, creating each ConvertSource with
 * that converter so the source can read the encode settings. RemoteMediaConverter.InitConverter
 * adds the sources to the media converter in this order, and its Dispose disposes those still
 * listed. RemoveAt and Clear only take sources out of the list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Syromex.Multimedia;
using Syromex.Multimedia.Interfaces;

namespace Syromex.Multimedia.Converter
{
	class ConvertSourceList : MarshalByRefObject, IConvertSourceList, IEnumerable
	{
		RemoteMediaConverter converter;
		List<ConvertSource> sourceList = new List<ConvertSource>();

		public ConvertSourceList(RemoteMediaConverter converter)
		{
			this.converter = converter;
		}

		/// <summary>
		/// Both Add overloads append the new source and return it, so the caller can go on to
		/// configure it through IConvertSource.
		/// </summary>
		public IConvertSource Add(string fileName, DEC_MODEL decodeModel, double timeStart)
		{
			ConvertSource src = new ConvertSource(converter, fileName , decodeModel , timeStart);
			sourceList.Add(src);
			return src;
		}

		public IConvertSource Add(string fileName, ZALRELIN.Device.IFileProvider streamsource, DEC_MODEL decodeModel, double timeStart)
		{
			ConvertSource src = new ConvertSource(converter, fileName, streamsource, decodeModel, timeStart);
			sourceList.Add(src);
			return src;
		}

		public void RemoveAt(int index)
		{
			sourceList.RemoveAt(index);
		}

		public void Clear()
		{
			sourceList.Clear();
		}

		#region IConvertSourceList
		public int Count { get { return sourceList.Count; } }

		IConvertSource IConvertSourceList.this[int index]
		{
			get { return sourceList[index]; }
		}

		/// <summary>
		/// Typed indexer for code in this assembly; the interface indexer returns the same object.
		/// </summary>
		public ConvertSource this[int index]
		{
			get { return sourceList[index]; }
		}
		#endregion
		
		public IEnumerator GetEnumerator()
		{
			return sourceList.GetEnumerator();
		}
	}
}
