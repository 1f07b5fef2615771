using System;
using System.Collections.Generic;
using System.Data;

namespace Lanlavik.PV.Common
{
  /// <summary>
  /// Classe de base abstraite pour associé le résultat d'une procédure PV avec une requête utilisée
  /// dans son exécution.
  /// </summary>
  /// <remarks>
  /// Cette classe est utilisée pour ajouter des colonnes de calcul à un résultat de procédure PV.
  /// Le calcul doit se faire à l'intérieur d'un IDataReader (pour le cas projeté) ou d'un travail sur les 
  /// entities chargées. C'est à cela que sert cette classe de base : fournir une mécanique standard
  /// pour inclure ce type de colonnes dans un résultat de procédure.
  /// </remarks>
  public abstract class ColumnsAdder : IDisposable
  {
    /// <summary>
    /// Retourne les colonnes qui sont ajoutées
    /// </summary>
    /// <remarks>
    /// Avant d'appeler NextRow, les colonnes qui vont être calculées doivent être connues. Cela donne lieu à
    /// un appel immédiat de méthode à la création du adder associé à une requête.
    /// </remarks>
    /// <returns>la liste de ces colonnes. Ce sont l'intitulé des colonnes (sous forme de nom tel que 'NOMPROP')</returns>
    public abstract IEnumerable<DataReaderColumn> GetColumnsDescription();

    /// <summary>
    /// Méthode à appeler pour chaque nouvelle ligne d'un résultat de procédure PV : elle ajoute les données
    /// au tableau passé qui correspond au tableau de données d'un dataReader.
    /// </summary>
    /// <remarks>
    /// Cette méthode sera appelée pour chaque ligne d'un résultat de procédure PV. Elle va ajouter dans le
    /// tableau passé des données pour les colonnes indiqués par dstIndex (taille du tableau dst pratiquement).
    /// Ce tableau doit être suffisamment grand pour prendre la valeur (il n'y a pas de controle dans cette classe)
    /// </remarks>
    /// <param name="src">Le dataReader correspondant à la ligne d'origine</param>
    /// <param name="dst">Le tableau de colonnes qui va être utilisé par le dataReader (une colonne par entrée)</param>
    /// <param name="dstIndex">Indique la position (offset) où il faut ecrire dans le tableau dst les valeurs</param>
    public abstract void NextRow(System.Data.IDataReader src, object[] dst, int dstIndex);

    /// <summary>
    /// Runs only when Dispose() was never called; it passes false, so overrides must not touch
    /// other managed objects in that case.
    /// </summary>
    ~ColumnsAdder()
    {
      Dispose(false);
    }

    /// <summary>
    /// Override point for subclasses that hold resources. Dispose() has no guard of its own, so
    /// overrides should tolerate being called more than once.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }

    /// <summary>
    /// Liberation des ressources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      // Once resources are released explicitly, the finalizer would only repeat the work, so it is
      // suppressed.
      GC.SuppressFinalize(this);
    }

  }

}
