using System;
using System.Runtime.Serialization;

namespace Lanlavik.PV.Engine.Fertilizing;

/// <summary>
/// Classe décrivant un couple de codes Criterium majeur / mineur
/// </summary>
[Serializable]
[DataContract]
public class Criteria
{
   /// <summary>
   /// Both codes may be null; nothing here checks them.
   /// </summary>
   private string _criteriaCode;
   private string _criteriaLocalCode;

   /// <summary>
   /// Code du Criterium majeur
   /// </summary>
   [DataMember]
   public string CriteriaCode
   {
      get { return _criteriaCode; }
      set { _criteriaCode = value; }
   }

   /// <summary>
   /// Code du Criterium mineur
   /// </summary>
   [DataMember]
   public string CriteriaLocalCode
   {
      get { return _criteriaLocalCode; }
      set { _criteriaLocalCode = value; }
   }

}
