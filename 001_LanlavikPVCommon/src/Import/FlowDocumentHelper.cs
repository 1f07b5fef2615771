using System.Windows.Controls;
using System.Windows.Documents;
using System.Collections.Generic;

namespace Lanlavik.PV.Common.Import
{
    using Lanlavik.PV.Common.Report;
    using Lanlavik.PV.Common.Task;
    using Progiciel.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Classe utilitaire pour créer le rapport d'analyse
    /// </summary>
    public static class FlowDocumentHelper
    {
        /// <summary>
        /// Crée un rapport d'analyse pour le document
        /// </summary>
        /// <param name="businessLogs">la liste des logs associé</param>
        /// <returns>un FlowDocument</returns>
        public static FlowDocument CreateFlowDocument(List<Lanlavik.PV.Common.Report.BusinessLog> businessLogs)
        {
            FlowDocument document = new FlowDocument();

            if (businessLogs != null && businessLogs.Count > 0)
            {
                foreach (Lanlavik.PV.Common.Report.BusinessLog businessLog in businessLogs)
                {
                    // Every business log starts a new paragraph, so each log becomes its own block
                    // in the document, in list order.
                    WriteBusinessLines(true, document, null, businessLog.Lines, businessLog.ManageIndent, 0);
                }
            }

            return document;
        }

        /// <summary>
        /// Ecrit la liste des BusinessLine.
        /// </summary>
        /// <param name="createParagraph">Indique si il faut créer un nouveau paragraphe</param>
        /// <param name="currentDocument">Le currentDocument courant</param>
        /// <param name="currentParagraph">le currentParagraph courant</param>
        /// <param name="lines">Les lignes</param>
        /// <param name="manageIndent"></param>
        /// <param name="indentLevel"></param>
        private static void WriteBusinessLines(bool createParagraph, FlowDocument currentDocument, Paragraph currentParagraph, List<BusinessLine> lines, bool manageIndent, int indentLevel)
        {
            bool newParagraph = false;

            // Si le currentDocument n'existe pas on en créé un
            if (currentDocument == null)
            {
                // A document created here is local to this call, so paragraphs written into it
                // never reach the caller.
                currentDocument = new FlowDocument();
            }

            // On indente pas le paragraphe
            if (!manageIndent)
            {
                // With indentation turned off the level is forced to 0 at every depth, because
                // each recursive call passes through here again.
                indentLevel = 0;
            }

            if (lines != null && lines.Count > 0)
            {
                // A new paragraph is made when asked for or when none was passed in, so a null
                // paragraph never reaches the writer.
                if (createParagraph || currentParagraph == null)
                {
                    newParagraph = true;

                    // On créé un nouveau paragraphe
                    currentParagraph = CreateNewParagraph();
                }

                foreach (BusinessLine line in lines)
                {
                    // On ajoute le Texte et l'Image
                    AddImageAndTextToParagraph(indentLevel, currentParagraph, line.Image, line.Text, null);

                    if (line.Lines != null && line.Lines.Count > 0)
                    {
                        // On recommence cette méhto en indiquant qu'il ne faut pas créer de paragraphe
                        WriteBusinessLines(false, currentDocument, currentParagraph, line.Lines, manageIndent, indentLevel + 1);
                    }
                }

                // Si on a créé le paragraphe on l'ajoute au currentDocument
                if (newParagraph)
                {
                    // The paragraph is added only by the call that created it, after all nested
                    // lines are written, so recursive calls never add the same paragraph twice.
                    currentDocument.Blocks.Add(currentParagraph);
                }
            }
        }

        /// <summary>
        /// Ajoute l'image et le texte dans le rapport
        /// </summary>
        /// <param name="indentLevel">Niveau d'indentation</param>
        /// <param name="paragraph">context du rapport</param>
        /// <param name="imageResource">l'image</param>
        /// <param name="textResource">le texte</param>
        public static void AddImageAndTextToParagraph(int indentLevel, Paragraph paragraph, string imageResource, string textResource, string[] parameters)
        {
            // Gestion de l'indentation
            string indentText = string.Empty;

            if (indentLevel > 0)
            {
                for (int i = 0; i < indentLevel; i++)
                {
                    // One indentation resource string is repeated per level; for example, level 3
                    // prefixes the text with three copies of it.
                    indentText += ApplicationResources.Instance.GetString("Core.Import.Message.Indentation");
                }
            }

            if (!string.IsNullOrEmpty(indentText))
            {
                paragraph.Inlines.Add(indentText);
            }

            if (!string.IsNullOrEmpty(imageResource))
            {
                Image image = new Image();
                // The image resource key is resolved from the running application's resources and
                // must name a DrawingImage, or the cast throws.
                image.Source = (DrawingImage)((System.Windows.Application)Lanlavik.Progiciel.Windows.Application.Current).FindResource(imageResource);
                // The icon is sized at 13 by 13 to fit within the 16-unit line height set in
                // CreateNewParagraph.
                image.Width = 13;
                image.Height = 13;
                paragraph.Inlines.Add(image);
                paragraph.Inlines.Add(ApplicationResources.Instance.GetString("Core.Import.Message.OneSpace"));
            }

            // Every entry ends with a LineBreak, so each line shows on its own row inside the
            // shared paragraph.
            paragraph.Inlines.Add(ApplicationResources.Instance.GetString(textResource, parameters));
            paragraph.Inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Ajoute l'image et le texte dans le rapport
        /// </summary>
        /// <param name="paragraph">context du rapport</param>
        /// <param name="imageResource">l'image</param>
        /// <param name="textResource">le texte</param>
        public static void AddImageAndTextToParagraph(Paragraph paragraph, string imageResource, string textResource)
        {
            // An empty array, not null, is passed as the format arguments for text with no
            // placeholders.
            string[] parameters = new string[] { };
            AddImageAndTextToParagraph(0, paragraph, imageResource, textResource, parameters);
        }

        /// <summary>
        /// Ajoute l'image et le texte dans le rapport
        /// </summary>
        /// <param name="paragraph">context du rapport</param>
        /// <param name="imageResource">l'image</param>
        /// <param name="textResource">le texte</param>
        public static void AddImageAndTextToParagraph(Paragraph paragraph, string imageResource, string textResource, string parameter)
        {
            string[] parameters = new string[] { parameter };
            AddImageAndTextToParagraph(0, paragraph, imageResource, textResource, parameters);
        }

        /// <summary>
        /// Ajoute l'image et le texte dans le rapport
        /// </summary>
        /// <param name="paragraph">context du rapport</param>
        /// <param name="imageResource">l'image</param>
        /// <param name="textResource">le texte</param>
        public static void AddImageAndTextToParagraph(Paragraph paragraph, string imageResource, string textResource, string[] parameters)
        {
            AddImageAndTextToParagraph(0, paragraph, imageResource, textResource, parameters);
        }

        /// <summary>
        /// Ajoute le texte du titre du concept dans le rapport
        /// </summary>
        /// <param name="paragraph">context du rapport</param>
        /// <param name="concept">Type de concept</param>
        public static void AddParagraphConceptTitle(Paragraph paragraph, Concept concept)
        {
            string modelKey = "ReferenceResources.PV_System" + ".%Activity%.Concept." + concept.ToString();
            string modelValue = ApplicationResources.Instance.GetString(modelKey);
            // When the activity-specific key has no translation, the lookup seems to return text
            // that still contains the key prefix; in that case the generic concept title is used
            // instead.
            if (modelValue.Contains("ReferenceResources.PV_System"))
            {
                AddParagraphTitle(paragraph, ApplicationResources.Instance.GetString("ReferenceResources.PV_System" + ".Concept." + concept.ToString()) + " :");
            }
            else
            {
                AddParagraphTitle(paragraph, modelValue + " :");
            }
        }

        /// <summary>
        /// Ajoute le texte du titre dans le rapport
        /// </summary>
        /// <param name="paragraph">context du rapport</param>
        /// <param name="title">le titre</param>
        public static void AddParagraphTitle(Paragraph paragraph, string title)
        {
            paragraph.Inlines.Add(title);
            paragraph.Inlines.Add(new LineBreak());
        }

        /// <summary>
        /// Create a paragraph with the good parameters
        /// </summary>
        /// <returns>retourne un rapport="Paragraph"/></returns>
        public static Paragraph CreateNewParagraph()
        {
            // Every report paragraph shares these font and line-height settings, so all logs look
            // the same.
            return new Paragraph()
            {
                FontFamily = new FontFamily("Tahoma"),
                FontSize = 11,
                FontStyle = System.Windows.FontStyles.Normal,
                LineHeight = 16,
            };
        }
    }
}
