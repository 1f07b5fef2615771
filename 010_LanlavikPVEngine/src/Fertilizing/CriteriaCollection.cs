/*
 * Serializable list of Criteria pairs; the copy constructor adds each element of the given list in
 * order, keeping duplicates, and a null list throws in the foreach.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lanlavik.PV.Engine.Fertilizing;

/// <summary>
/// Collection de Criteria
/// </summary>
[Serializable]
[CollectionDataContract]
public class CriteriaCollection : List<Criteria>
{
   public CriteriaCollection()
   {
   }

   public CriteriaCollection(List<Criteria> criterias)
   {
      foreach (var criteria in criterias)
      {
         Add(criteria);
      }
   }
}
