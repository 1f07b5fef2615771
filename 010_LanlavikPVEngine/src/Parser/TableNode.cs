// B6 EVO 273231 Ajout des mots-clés pour les tables -> paramètres accessibles dans une règle

using Lanlavik.PV.Engine.Fertilizing;

namespace Lanlavik.PV.Engine.Parser
{
    /// <summary>
    /// Table parameter "Name[criteria]". LocalCode is the written name, and Criterias holds the
    /// arguments in written order.
    /// </summary>
    public class TableNode : Node
  {
      #region Constructor

      public TableNode()
      {
          NodeType = NodeType.TableNode;
      }
      #endregion

      #region Properties

      /// <summary>
      /// The compiler never sets this; only LocalCode is filled from the formula text.
      /// </summary>
      public string Code
      {
          get;
          set;
      }

      public string LocalCode
      {
          get;
          set;
      }

      public CriteriaCollection Criterias { get; set; }

      #endregion
  }
}
