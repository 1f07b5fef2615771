using System;
using Lanlavik.PV.Common.Characteristic;

namespace Lanlavik.PV.Core.Characteristic
{
  #pragma warning disable 1591
  /// <summary>
  /// Initialisation des objets métier ItemListVariable.
  /// </summary>
  public sealed class ItemListVariableInitializer
  {
    /// <summary>
    /// ItemListVariable à initialiser.
    /// </summary>
    public ItemListVariable ItemListVariable { get; set; }

    /// <summary>
    /// Effectue l'initialisation d'un objet ItemListVariable.
    /// </summary>
    public void Execute()
    {
      // Each call assigns a new identity, which the uniqueness check relies on to tell items
      // apart. No null guard: an unset ItemListVariable throws NullReferenceException.
      ItemListVariable.Id = Guid.NewGuid();
      ItemListVariable.Name =  null;
    }
  }
  #pragma warning restore 1591
}
