using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Document
{
    /// <summary>Règles liées à la gestion des document de PiloteVigne<br/>
    /// Les documents sont des fichiers attachés à la plupart des entités de PV<br/>
    /// </summary>
    public static class DocumentRule
    {
        /// <summary>Retourne la taille maximum des fichiers suivant l'extension donnée en entrée.</summary>
        /// <param name="extension">Extension du document</param>
        /// <exception cref="NotImplementedException">Extension inconnue</exception>
        /// <returns>Taille maximum du fichier à partir d'une extension</returns>
        public static int GetSizeMaxInBytes(string extension)
        {
            // The match is case-sensitive and needs the leading dot, so ".JPG" or "jpg" throw
            // NotImplementedException. Every extension in GetAllowedExtensions has a case here, so
            // add new ones to both.
            switch (extension)
            {
                case ".bmp":
                case ".jpg":
                case ".png":
                case ".ppt":
                case ".pdf":
                case ".doc":
                case ".odt":
                case ".ods":
                case ".odp":
                case ".xls":
                case ".csv":
                case ".txt":
                case ".jpeg":
                case ".docx":
                case ".xlsx":
                case ".pptx":
                    // 20 × 1024 × 1024 = 20,971,520 bytes.
                    return 20 * 1024 * 1024;   // 20Mo
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>Liste des extensions de fichiers autorisées pour les documents PiloteVigne</summary>
        /// <returns>Liste des extensions des documents autorisées dans PiloteVigne</returns>
        public static List<string> GetAllowedExtensions()
        {
            // A new list is built on each call, so callers may modify it without affecting others.
            return new List<string>()
            {
                ".bmp",
                ".csv",
                ".doc",
                ".docx",
                ".jpeg",
                ".jpg",
                ".odp",
                ".ods",
                ".odt",
                ".pdf",
                ".png",
                ".ppt",
                ".pptx",
                ".txt",
                ".xls",
                ".xlsx",
            };
        }
    }
}
