using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Map.Representation
{
	/// <summary>
	/// Defines the representation extractor base class
	/// </summary>
	public abstract class Extractor : IDisposable
	{
		/// <summary>
		/// Guards Dispose(bool) so it runs at most once, whether from Dispose or from the
		/// finalizer.
		/// </summary>
		private bool _disposed;

		/// <summary>
		/// Gets the default aspect id
		/// </summary>
		public Guid DefaultAspectId { get; private set; }
		
		/// <summary>
		/// Initializes a new instance of the <see cref="Extractor"/> class
		/// </summary>
		/// <param name="defaultAspectId">The default aspect id</param>
		protected Extractor(Guid defaultAspectId)
		{
			// Derived extractors return this id for a map object that has no aspect of its own.
			DefaultAspectId = defaultAspectId;
		}

		/// <summary>
		/// Finalizes an instance of the <see cref="Extractor"/> class
		/// </summary>
		~Extractor()
		{
			if (!_disposed)
			{
				// On the finalizer path disposing is false, so derived classes must not touch
				// other managed objects there.
				Dispose(false);
				_disposed = true;
			}
		}

		/// <summary>
		/// Dispose the extractor
		/// </summary>
		public void Dispose()
		{
			if (!_disposed)
			{
				Dispose(true);
				_disposed = true;
			}
			// This is called even after an earlier Dispose, so the finalizer never runs once
			// Dispose has been called.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Performs extraction
		/// </summary>
		/// <param name="mapObjectIds">List of mapobjectIds</param>
		/// <returns>A list of couples made up of mapObjectId and associated aspectId</returns>
		public abstract List<KeyValuePair<Guid, Guid>> Extract(IList<Guid> mapObjectIds);

		/// <summary>
		/// Dispose the extractor
		/// </summary>
		/// <param name="disposing"><see langword="true"/> perform object disposing, <see langword="false"/> otherwise</param>
		protected abstract void Dispose(bool disposing);
	}
}
