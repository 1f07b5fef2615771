using System;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Windows;
using HtmlAgilityPack;
using Lanlavik.Diagnostics;
using Lanlavik.PV.Common;
using Lanlavik.Windows;

namespace Lanlavik.PV.Core.Supply.Phyto.EPhy
{
    /// <summary>
    /// Représente un gestionnaire de l'affichage de l'ePhy pour l'Espagne.
    /// </summary>
    public sealed class SpainEPhyViewer : IEPhyViewer
    {
        #region Variables d'instances

        /// <summary>Url d'accès à l'EPhy.</summary>
        private readonly string _url;

        /// <summary>Code de la SA à afficher.</summary>
        private readonly string _phytoCode;

        /// <summary>Gère les appels à des programmes externes.</summary>
        private readonly IProcessHelper _process;

        #endregion

        #region Constructeurs

        /// <summary>
        /// Initialise une nouvelle instance de la classe <see cref="SpainEPhyViewer"/>.
        /// </summary>
        /// <param name="url">Url d'accès à l'EPhy.</param>
        /// <param name="phytoCode">Code de la SA à passer dans l'url.</param>
        /// <param name="process">Gère les appels à des programmes externes.</param>
        public SpainEPhyViewer(string url, string phytoCode, IProcessHelper process)
        {
            _url = url;
            _phytoCode = phytoCode;
            _process = process;
        }

        #endregion

        #region Méthodes d'instances

        /// <see cref="IEPhyViewer.View" />
        public void View()
        {
            // Lookup then download run synchronously on the calling thread; a failed lookup
            // returns an empty id and the download step then does nothing.
            var idInternal = GetPhytoId();
            GetPhytoDocument(idInternal);
        }

        /// <summary>
        /// Retrouve l'id interne du produit phytosanitaire.
        /// </summary>
        /// <returns>Id interne du produit phytosanitaire, ou une chaîne vide en cas d'erreur</returns>
        internal string GetPhytoId()
        {
            using (var client = new HttpClient())
            {
                //Création de l'url de la requête
                var url = new Uri(new Uri(_url), string.Format(CultureInfo.InvariantCulture, "Productos/ProductosGrid?NumRegistro={0}", _phytoCode));

                //Configuration du client http
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("text/html"));
                // Both requests send the same user agent and a 10-second timeout.
                client.DefaultRequestHeaders.UserAgent.ParseAdd("Geofolia");
                client.Timeout = TimeSpan.FromSeconds(10);

                var doc = new HtmlDocument();

                //Appel à l'url
                try
                {
                    var constructTask = client.GetStringAsync(url);
                    // Blocking on the task wraps failures in AggregateException, which only the
                    // general catch below handles; the specific catches apply only to exceptions
                    // thrown before the task starts.
                    constructTask.Wait();

                    doc.LoadHtml(constructTask.Result);
                }
                catch (WebException ex)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneFicheNoServer"), url.AbsoluteUri, ex.Message);
                    return string.Empty;
                }
                catch (HttpRequestException ex)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneConnectionError"), url.AbsoluteUri, ex.Message);
                    return string.Empty;
                }
                catch (InvalidOperationException ex)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneConnectionError"), url.AbsoluteUri, ex.Message);
                    return string.Empty;
                }
                catch (Exception ex)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneNoInternet"), url.AbsoluteUri, ex.Message);
                    return string.Empty;
                }

                //Recherche du bouton contenant l'id interne du produit phytosanitaire
                var buttons = doc.DocumentNode.SelectNodes("//button[contains(@class, 'btnFichaProductoPdf') and @data-id]");

                // Exactly one matching button is required; zero or several matches are each
                // reported to the user and give an empty id.
                if (buttons == null || buttons.Count == 0)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneFicheNotFound"), url.AbsoluteUri, "");
                    return string.Empty;
                }
                if (buttons.Count > 1)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneMultiFiches"), url.AbsoluteUri, "");
                    return string.Empty;
                }

                // Retourne l'id interne du produit phytosanitaire
                return buttons[0].Attributes["data-id"].Value;
            }
        }

        /// <summary>
        /// Écrit le message d'erreur dans les logs et dans une boîte de dialogue
        /// </summary>
        /// <param name="errorMessage">Message d'erreur lisible</param>
        /// <param name="technicalErrorMessage">Message d'erreur technique, url appelée</param>
        /// <param name="exceptionMessage">Messsage optionnel de l'exception à l'origine de l'erreur</param>
        private static void LogError(string errorMessage, string technicalErrorMessage, string exceptionMessage = "")
        {
            // Every failure is both traced and shown in a blocking dialog, so callers must be on
            // the UI thread.
            Trace.WriteLine(errorMessage + " " + technicalErrorMessage + " " + exceptionMessage, TraceLevel.Error);
            DialogBox.ShowMessage(errorMessage, MessageBoxButton.OK);
        }

        /// <summary>
        /// Télécharge la fiche technique du produit phytosanitaire et lance l'affichage
        /// </summary>
        /// <param name="idInternal">Id interne à utiliser pour télécharger la fiche</param>
        internal void GetPhytoDocument(string idInternal)
        {
            // An empty id means the lookup already reported its error, so returning here avoids a
            // second dialog.
            if (idInternal.IsNullOrEmpty())
            {
                return;
            }

            //Création du client http
            using (var client = new HttpClient())
            {
                //Configuration du client http
                client.DefaultRequestHeaders.Accept.Clear();
                client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
                client.DefaultRequestHeaders.UserAgent.ParseAdd("Geofolia");
                client.Timeout = TimeSpan.FromSeconds(10);

                //Crée un fichier temporaire où écrire la fiche phytosanitaire
                FileInfo file = new FileInfo(Path.GetTempPath() + Guid.NewGuid() + ".pdf");

                //Crée les paramètres de la requête
                var url = new Uri(new Uri(_url), "Productos/ExportFichaProductoPdf");
                // The internal id is sent as a form-encoded POST field, not as a query string.
                var paramsContent = new[] { new System.Collections.Generic.KeyValuePair<string, string>("idProducto", idInternal) };

                //Envoi la requête post
                try
                {
                    using (var content = new FormUrlEncodedContent(paramsContent))
                    {
                        using (var constructTask = client.PostAsync(url, content))
                        {
                            constructTask.Wait();
                            // A non-success status throws here, and the catch blocks report it; no
                            // file is written in that case.
                            constructTask.Result.EnsureSuccessStatusCode();

                            using (var readTask = constructTask.Result.Content.ReadAsStreamAsync())
                            {
                                //Ecrit le fichier de manière synchrone
                                using (FileStream fileStream = File.Create(file.FullName))
                                {
                                    //Récupère le retour de la requête
                                    readTask.Result.Seek(0, SeekOrigin.Begin);

                                    //Copie le retour dans le fichier
                                    readTask.Result.CopyTo(fileStream);
                                }
                            }
                        }
                    }
                }
                catch (WebException ex)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneFicheNoServer"), url.AbsoluteUri, ex.Message);
                    return;
                }
                catch (HttpRequestException)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneFicheNotFound"), url.AbsoluteUri, "");
                    return;
                }
                catch (Exception)
                {
                    LogError(ApplicationResources.Instance.GetString("Core.Supply.Phyto.Message.DownloadPhytoEspagneError"), url.AbsoluteUri, "");
                    return;
                }
                //Affichage du document
                _process.Start(file.FullName);
            }
        }

        #endregion
    }
}
