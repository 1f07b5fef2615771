using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;

namespace Lanlavik.PV.Common
{
    /// <summary>
    /// Contient les informations suivantes :
    ///     - Table : 'PV.Plot'
    ///     - LockType : LockType.Table
    ///     - ForceSeek : true
    /// </summary>
    public class TableHint
    {
        /// <summary>
        /// Table sur laquelle s'applique ce Hint.
        /// </summary>
        public string Table
        {
            get;
            private set;
        }

        /// <summary>
        /// Type de lock sur la table à utiliser.
        /// </summary>
        public LockType LockType
        {
            get;
            private set;
        }

        /// <summary>
        /// Force l'utilisation d'indexes.
        /// </summary>
        public bool ForceSeek
        {
            get;
            private set;
        }

        /// <summary>
        /// Construit un hint.
        /// </summary>
        /// <param name="table">Table à locker.</param>
        /// <param name="lockType">Type de lock à appliquer sur la table.</param>
        /// <param name="forceSeek">Force l'utilisation d'indexes.</param>
        public TableHint(string table, LockType lockType = LockType.None, bool forceSeek = false)
        {
            this.Table = table;
            this.LockType = lockType;
            this.ForceSeek = forceSeek;
        }

        /// <summary>
        /// Retourne la représentation textuelle de ce hint.
        /// </summary>
        public string GetSql()
        {

            // With no lock and no seek, the hint is the empty string, so no empty WITH () clause
            // is produced.
            if (!ForceSeek && LockType == LockType.None)
            {
                return string.Empty;
            }

            // The leading space lets the result be appended right after a table name, e.g. " WITH
            // (ROWLOCK, XLOCK, FORCESEEK)".
            return string.Format(CultureInfo.InvariantCulture, " WITH ({0})", string.Join(", ", GetHints()));

        }

        private IEnumerable<string> GetHints()
        {

            // Both lock types also take XLOCK, so the locks taken are exclusive at row or page
            // level.
            if (LockType == LockType.Row)
            {
                yield return "ROWLOCK";
                yield return "XLOCK";
            }

            if (LockType == LockType.Table)
            {
                yield return "PAGLOCK";
                yield return "XLOCK";
            }

            if (ForceSeek)
            {
                yield return "FORCESEEK";
            }

        }

    }

    /// <summary>
    /// Représente les hints liés aux tables dans une requête.
    /// </summary>
    public class TableHintCollection : IEnumerable<TableHint>
    {
        private readonly Dictionary<string, TableHint> _items;

        /// <summary>
        /// Construit une instance de TableHintCollection.
        /// </summary>
        public TableHintCollection()
        {
            _items = new Dictionary<string, TableHint>();
        }

        /// <summary>
        /// Efface tous les hints enregistrés.
        /// </summary>
        public void Clear()
        {
            _items.Clear();
        }

        /// <summary>
        /// Ajoute un hint à la liste.
        /// Si un hint existe déjà sur la même table, une exception est levée.
        /// </summary>
        public void Add(TableHint hint)
        {

            // One hint per table: Dictionary.Add throws ArgumentException when the table is
            // already present.
            _items.Add(hint.Table, hint);
        }


        /// <summary>
        /// Retourne le hint correspond à la table indiquée, ou bien null si aucun hint n'est indiqué.
        /// </summary>
        public TableHint Get(string tableName)
        {

            TableHint h;
            // A miss leaves h at its default, so null is returned.
            _items.TryGetValue(tableName, out h);
            return h;

        }

        /// <summary>
        /// Retourne l'énumérateur permettant de parcourir la liste.
        /// </summary>
        public IEnumerator<TableHint> GetEnumerator()
        {
            // Enumeration order follows the dictionary and is not guaranteed to be the order in
            // which hints were added.
            return _items.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
