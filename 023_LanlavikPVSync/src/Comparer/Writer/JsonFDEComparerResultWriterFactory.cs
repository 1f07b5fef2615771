/*
 * Always returns a new JSON writer, so every result is written in the grouped JSON form.
 */
using System.Collections.Generic;

namespace Lanlavik.PV.Sync.Comparer.Writer
{
  public static class JsonFDEComparerResultWriterFactory
  {
    public static IJsonFDEComparerResultWriter GetWriter()
    {
      return new JsonFDEComparerResultJsonWriter();
    }
  }
}
