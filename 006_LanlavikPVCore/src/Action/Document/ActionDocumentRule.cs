using System;
using System.IO;
using System.Linq;
using Lanlavik.Data;
using Lanlavik.PV.Common.Action;
using Lanlavik.PV.Common.Document;
#pragma warning disable 1591

namespace Lanlavik.PV.Core.Action.Document
{
	/// <summary>
	/// Classe métier régissant les documents attachés aux actions
	/// </summary>
	public static class ActionDocumentRule
	{
		/// <summary>
		/// Controle du fichier attaché à une action
		/// </summary>
		/// <param name="document">Document à contrôler</param>
		/// <param name="br">Résultat d'execution du controle</param>
		public static bool CheckFile(ActionDocument document, BusinessResult br)
		{
			// On s'arrête si l'extension du fichier est KO
			if (!CheckFileExtension(document, br))
				return false;

			// The non-short-circuit & runs all three checks, so every failing rule adds its error
			// to br.
			return
				// Vide     
				CheckFileIsEmpty(document, br)
				//Taille max du document
				& CheckFileSize(document, br)
				//Taille max du nom de document
				& CheckFileName(document, br);
		}

		/// <summary>
		/// Controle si le fichier est vide
		/// </summary>
		/// <param name="document">Document à contrôler</param>
		/// <param name="br">Résultat d'exécution du contrôle</param>
		private static bool CheckFileIsEmpty(ActionDocument document, BusinessResult br)
		{
			if (document.Size == 0)
			{
				br.AddError(() => document.Size,
					BusinessErrorKindsPV.FieldRef.FieldRefBase, "Core.Action.Message.DocumentFileIsEmpty", document.Name);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Controle la taille max du fichier à attacher
		/// </summary>
		/// <param name="document">Document à contrôler</param>
		/// <param name="br">Résultat d'exécution du contrôle</param>
		private static bool CheckFileSize(ActionDocument document, BusinessResult br)
		{
			// 1048576 bytes is 1 MiB, so the message shows the maximum size in MiB.
			if (document.Size > DocumentRule.GetSizeMaxInBytes(Path.GetExtension(document.Name).ToLowerInvariant()))
			{
				br.AddError(() => document.Size,
					BusinessErrorKindsPV.FieldRef.FieldRefBase, "Core.Action.Message.DocumentSizeTooBig", document.Name, DocumentRule.GetSizeMaxInBytes(Path.GetExtension(document.Name)) / 1048576);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Controle la longueur du nom de fichier du fichier à attacher
		/// </summary>
		/// <param name="document">Document à contrôler</param>
		/// <param name="br">Résultat d'exécution du contrôle</param>
		private static bool CheckFileName(ActionDocument document, BusinessResult br)
		{
			// Only the file-name part of Name is measured, against a 500-character limit.
			if (Path.GetFileName(document.Name).Length > 500)
			{
				br.AddError(() => document.Name,
					BusinessErrorKindsPV.FieldRef.FieldRefBase, "Core.Action.Message.DocumentLengthTooBig", document.Name, 500);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Contrôle de l'extension du document
		/// </summary>
		/// <param name="document">Document à contrôler</param>
		/// <param name="br">Résultat d'exécution du contrôle</param>
		private static bool CheckFileExtension(ActionDocument document, BusinessResult br)
		{
			// Extensions compare case-insensitively, so ".PDF" matches ".pdf".
			if (!DocumentRule.GetAllowedExtensions().Contains(Path.GetExtension(document.Name), StringComparer.OrdinalIgnoreCase))
			{
				br.AddError(() => document.Name,
					BusinessErrorKindsPV.FieldRef.FieldRefBase, "Core.Action.Message.DocumentNotAllowedExtension", Path.GetExtension(document.Name), String.Join(", ", DocumentRule.GetAllowedExtensions()));
				return false;
			}
			return true;
		}
	}
}
