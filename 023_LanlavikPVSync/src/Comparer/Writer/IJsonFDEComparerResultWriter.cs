/*
 * Contract for result writers: Data must be set before Write serializes it to the given stream.
 */
using System.Collections.Generic;
using System.IO;

namespace Lanlavik.PV.Sync.Comparer.Writer
{
  public interface IJsonFDEComparerResultWriter
  {
    JsonFDEComparerResult Data { get; set; }

    void Write(Stream stream);
  }
}
