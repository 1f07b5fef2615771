using Lanlavik.Windows.Data;
using Lanlavik.PV.Common.Fertilizing;
using System;
using Lanlavik.PV.Common.Entities;
using Lanlavik.ServiceModel.Configuration;
using Lanlavik.ServiceModel;
using System.Windows;
using Lanlavik.PV.Common.Advice;
using Lanlavik.PV.Common.Fertilizing.EffluentStock;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using HtmlAgilityPack;

namespace Lanlavik.PV.Core.Fertilizing
{
    /// <summary>
    /// Outils de calcul du Ferti
    /// L true ==> alors on commence le calcul
    /// L false ==> il y a déjà une fabrique en train de se faire
    /// on approvisionne puis on ferme le tunnel
    /// </summary>
    public sealed class FertiComputeReentrancy : IDisposable
    {
        #region Private Fields

        /// <summary>
        /// tunnel des réentrants
        /// </summary>
        private static List<bool> _tokens = new List<bool>(1);

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// Récupère si le service peut lancer le calcul 
        /// </summary>
        public static bool CanCompute
        {
            get
            {
                // Computation is allowed only when no instance is alive; one open scope is enough
                // to block any other start.
                return !_tokens.Any();
            }
        }

        #endregion Public Properties

        #region Public Constructors

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="FertiComputeReentrancy" />.
        /// </summary>
        public FertiComputeReentrancy()
        {
            // Each instance adds one token, so nested scopes stack: two open scopes give a count
            // of 2, and computing stays blocked until both are disposed.
            _tokens.Add(false);
        }

        #endregion Public Constructors

        #region IDisposable

        /// <summary>
        /// gestion du IDisposable
        /// </summary>
        void IDisposable.Dispose()
        {
            // Removes the last token and relies on one Dispose per constructor call; a second
            // Dispose of the same instance would remove a token held by another scope, and one on
            // an empty list throws.
            _tokens.RemoveAt(_tokens.Count - 1);
        }

        #endregion

    }
}
