/*
 * Reads image-library data from SQL Server: image kinds arranged as a two-level tree filtered by
 * concepts, images by id or by concept, and the ids of images flagged for the aspect lookup. Each
 * loader follows the same path. It assigns a fresh BusinessResult to its out parameter, opens its
 * own Connect, and runs one parameterised query over rows of the caller's domain or the shared
 * Lanlavik domain. It then maps each row into result objects. A SqlException raised inside the try
 * goes to SqlDataExceptionHandlerImageLibrary, which records violations on the result, and the
 * method returns null rather than a partial collection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Microsoft.Data.SqlClient;
using Lanlavik.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Common.Loader;
using Lanlavik.Progiciel.Data;
using Lanlavik.ServiceModel;

namespace Lanlavik.PV.Common.UIEntityForm
{
    /// <summary>
    /// Service permettant de charger les éléments liés à la gestion des images et icones.
    /// </summary>
    public class ImageLibraryService : ServiceBase, IImageLibraryService
    {
        #region ImageKind

        /// <summary>
        /// Permet de charger la liste des ImageKind selon la liste des Concept passés en paramêtre
        /// </summary>
        /// <param name="concepts">La liste des Concept auquels appartiennent les ImageKind</param>
        /// <param name="businessResult">Le résultat pour récuperer les erreurs éventuelles</param>
        /// <returns>La collection des ImageKind trouvées par le service</returns>
        public ImageKindCollection LoadImageKinds(List<Concept> concepts, out BusinessResult businessResult)
        {
            /// initialiser la collection d'imageKind résultat
            ImageKindCollection imageKinds = new ImageKindCollection();
            /// Initialiser la résultat métier.
            businessResult = new BusinessResult();
            // Reused across rows; it holds the child kind already found under the current parent,
            // or null when this row's kind is new there.
            ImageKind resultKindByBusinessKey = null;
            // Kinds join to concepts in two ways: a child matches when its ImageKindId (the parent
            // id) is linked to one of the concepts, and a root (ImageKindId null) matches when its
            // own Id is linked. Sorting on ImageKindId first puts the null parent ids ahead of the
            // others in SQL Server's ascending order, so roots are read before their children. The
            // loop needs this because a child attaches only to a parent already in the list.
            // Example: root R with child C gives R's row first, then C's rows.
            string query = @" SELECT PV_System.ImageKind.Id, PV_System.ImageKind.ImageKindId,PV.Image_ImageKind.ImageId," + SqlQueryService.GetResourceStringFromTarget("PV_System.ImageKind.NameResourceId", "NameResourceId") + @" FROM PV_System.ImageKind 
                        LEFT OUTER JOIN  PV.Image_ImageKind ON (PV.Image_ImageKind.ImageKindId = PV_System.ImageKind.Id)
		                LEFT OUTER JOIN PV.Image ON PV.Image.Id = PV.Image_ImageKind.ImageId,
                        PV_System.ImageKind_Concept  
                      WHERE (PV_System.ImageKind.DomainId = @DomainId OR PV_System.ImageKind.DomainId = @LanlavikDomainId)
                      AND PV_System.ImageKind_Concept.ConceptId IN (SELECT Id FROM @ConceptIds)
                      AND (PV_System.ImageKind.ImageKindId = PV_System.ImageKind_Concept.ImageKindId
                         OR (PV_System.ImageKind.ImageKindId is null AND PV_System.ImageKind.Id=PV_System.ImageKind_Concept.ImageKindId))                   
                      Order by PV_System.ImageKind.ImageKindId,PV_System.ImageKind.NameResourceId,PV.Image.Name Asc;";

            // Each call opens and disposes its own connection rather than using one supplied by
            // the caller.
            using (Connect connect = new Connect())
            {
                // Open is called before the try, so any exception it raises is not caught by the
                // SqlException handler below and reaches the caller.
                connect.Open();
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                       
                        // Concept values are cast to int to fill the integer table parameter read
                        // by SELECT Id FROM @ConceptIds; the list is enumerated here, so a null
                        // concepts list throws before the query runs.
                        command.Parameters.Add(SqlQueryService.CreateIntTableParameter("@ConceptIds", concepts.Cast<int>().ToList()));
                        // Second domain parameter, so kinds owned by either the caller's domain or
                        // the Lanlavik domain are returned.
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                ImageKind imageKind = new ImageKind();
                                imageKind.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                // Name is read from the column the query builds with
                                // GetResourceStringFromTarget under the alias NameResourceId.
                                imageKind.Name = SqlQueryService.GetStringFromDataReader(dataReader, "NameResourceId");
                                // Guid.Empty here is taken as no parent, which marks a root kind
                                // below.
                                Guid parentId = SqlQueryService.GetGuidFromDataReader(dataReader, "ImageKindId");
                                // Guid.Empty here is taken as no image, the case of a kind whose
                                // LEFT OUTER JOIN found no image link.
                                Guid imageId = SqlQueryService.GetGuidFromDataReader(dataReader, "ImageId");
                                // n'ajouter que les imageKind ayant une image rattachée.
                                if (imageId != Guid.Empty)
                                {
                                    //verifier que le parent est déja dans la liste.
                                    ImageKind imageKindParent = imageKinds.Find(delegate(ImageKind ik) { return ik.Id == parentId; });
                                    // Only top-level entries are searched, so a row with an image
                                    // is kept only when its parent is already a root in the list;
                                    // a row whose parent is absent, including one with no parent
                                    // at all, is skipped.
                                    if (imageKindParent != null)
                                    {
                                        //Verifier que l'imagekind n'a pas déja été ajouté.
                                        resultKindByBusinessKey = imageKindParent.Childs.Find(ik => ik.Id == imageKind.Id);
                                        // A kind linked to several images yields one row per
                                        // image, so the later rows land here. Example: child C
                                        // with images I1 and I2 is created with [I1] on the first
                                        // row, then I2 is appended on the second.
                                        if (resultKindByBusinessKey != null)
                                        {
                                            // Ajouter l'image à l'imageKind en cours d'ajout
                                            if (resultKindByBusinessKey.Images == null)
                                            {
                                                resultKindByBusinessKey.Images = new List<Guid>(10);
                                            }
                                            resultKindByBusinessKey.Images.Add(imageId);
                                        }
                                        else
                                        {
                                            // First row for this child under this parent: the new
                                            // kind starts with its image and joins the parent's
                                            // Childs; children get no Childs collection of their
                                            // own.
                                            imageKind.Images = new List<Guid>(10);
                                            imageKind.Images.Add(imageId);
                                            imageKindParent.Childs.Add(imageKind);
                                        }
                                    }
                                }
                                else if (parentId == Guid.Empty && imageKinds.Find(ik => ik.Id == imageKind.Id) == null)
                                {
                                    // A row without an image and without a parent is treated as a
                                    // root kind and gets an empty Childs collection, ready for
                                    // later rows. A root that joins to several concepts is added
                                    // only once.
                                    imageKind.Childs = new ImageKindCollection();
                                    imageKinds.Add(imageKind);
                                }
                            }
                        }
                    }
                }
                catch (SqlException err)
                {
                    // Only SqlException is caught; the handler turns it into violations on
                    // businessResult, and null tells the caller the load failed instead of handing
                    // back a partly built tree.
                    SqlDataExceptionHandlerImageLibrary sqlErrorHandler = new SqlDataExceptionHandlerImageLibrary();
                    sqlErrorHandler.Analyze(err, businessResult);
                    return null;
                }
            }
            // On success the list holds only root kinds, each carrying its children; images are
            // recorded only on the children.
            return imageKinds;
        }
        #endregion

        #region Image

        /// <summary>
        /// Chargement des images selon leurs identifiants.
        /// </summary>
        /// <param name="imageIds">La liste des identifiants des images à charger.</param>
        /// <param name="businessResult">Le résultat des traitements pour remonter d'éventuelles violations.</param>
        /// <returns>Une collection d'images correspondant aux identifiants passés en paramètres.</returns>
        public ImageCollection LoadImages(List<Guid> imageIds, out BusinessResult businessResult)
        {
            // Result order follows the query's ORDER BY name, not the order of imageIds.
            ImageCollection images = new ImageCollection();
            businessResult = new BusinessResult();
            string query = @" SELECT Image.Id,Image.DomainId,Image.Name,Image.ResourceId,Image.FormatCode, 
                        Image.XOffset, Image.YOffset, Image.IsInAspectLookup, Image.IsRichImage 
                FROM PV.Image
                WHERE (Image.DomainId = @DomainId  OR Image.DomainId = @LanlavikDomainId)
                 AND Image.Id in (SELECT id FROM @Ids) order by name;";

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // Ids go in as a table parameter matched with IN, so a duplicated id still
                        // yields one row and an id outside both domains yields none.
                        command.Parameters.Add(SqlQueryService.CreateGuidTableParameter("@Ids", imageIds));
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                Image image = new Image();
                                image.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                image.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                image.IdResource = SqlQueryService.GetStringFromDataReader(dataReader, "ResourceId");
                                // FormatCode is stored as a string and mapped to FormatKind by the
                                // helper.
                                image.FormatKind = EnumHelperPV.EnumValueOf<FormatKind>(SqlQueryService.GetStringFromDataReader(dataReader, "FormatCode"));
                                // Flag columns are smallint; any non-zero value reads as true,
                                // e.g. 1 or 2 give true and 0 gives false.
                                image.IsInAspectLookup = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsInAspectLookup") != 0;
                                image.IsRichImage = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsRichImage") != 0;
                                // Offsets are stored as decimal; the cast to double can round a
                                // value with more significant digits than a double holds.
                                image.XOffset = (double)SqlQueryService.GetDecimalFromDataReader(dataReader, "XOffset");
                                image.YOffset = (double)SqlQueryService.GetDecimalFromDataReader(dataReader, "YOffset");
                                images.Add(image);
                            }
                        }
                    }
                }
                catch (SqlException err)
                {
                    // Same failure contract as the other loaders: violations in businessResult and
                    // a null return.
                    SqlDataExceptionHandlerImageLibrary sqlErrorHandler = new SqlDataExceptionHandlerImageLibrary();
                    sqlErrorHandler.Analyze(err, businessResult);
                    return null;
                }
            }
            return images;
        }

        /// <summary>
        /// Chargement des images rattachées à un concept.
        /// </summary>
        /// <param name="concept">Le concept pour lequel chargé les images adéquates.</param>
        /// <param name="businessResult">Le résultat des traitements pour remonter d'éventuelles violations.</param>
        /// <returns>Une collection d'images rattachées au concept passé en paramètre.</returns>
        public ImageCollection LoadImagesByConcept(Concept concept, out BusinessResult businessResult)
        {
            ParameterHelper.CheckNullParameter(concept, "Concept");
            ImageCollection images = new ImageCollection();
            businessResult = new BusinessResult();
            // Inner joins keep only images linked to a kind whose own Id is tied to the concept in
            // ImageKind_Concept, with no match through a parent kind as in LoadImageKinds. Without
            // DISTINCT, an image linked to the concept through two kinds comes back twice.
            string query = @"    SELECT  Image.Id,
                            Image.Name,
                            Image.ResourceId,
                            Image.FormatCode, 
                            Image.XOffset,
                            Image.YOffset,
                            Image.IsInAspectLookup,
                            Image.IsRichImage 
                    FROM PV.Image
                    INNER JOIN PV.Image_ImageKind ON (PV.Image_ImageKind.ImageId = PV.Image.Id)
                    INNER JOIN PV_System.ImageKind_Concept ON (PV_System.ImageKind_Concept.ImageKindId = PV.Image_ImageKind.ImageKindId)
                    WHERE (Image.DomainId = @DomainId  OR Image.DomainId = @LanlavikDomainId)
                    AND PV_System.ImageKind_Concept.ConceptId = @ConceptId
                    ORDER BY Name;";

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        // The concept is passed as its integer value.
                        command.Parameters.Add(SqlQueryService.CreateIntParameter("@ConceptId", (int)concept));
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                Image image = new Image();
                                image.Id = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                image.Name = SqlQueryService.GetStringFromDataReader(dataReader, "Name");
                                image.IdResource = SqlQueryService.GetStringFromDataReader(dataReader, "ResourceId");
                                // As in LoadImages, the offsets are read as decimal and narrowed
                                // to double.
                                image.XOffset = (double)SqlQueryService.GetDecimalFromDataReader(dataReader, "XOffset");
                                image.YOffset = (double)SqlQueryService.GetDecimalFromDataReader(dataReader, "YOffset");
                                image.FormatKind = EnumHelperPV.EnumValueOf<FormatKind>(SqlQueryService.GetStringFromDataReader(dataReader, "FormatCode"));
                                image.IsInAspectLookup = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsInAspectLookup") != 0;
                                image.IsRichImage = SqlQueryService.GetSmallIntFromDataReader(dataReader, "IsRichImage") != 0;
                                images.Add(image);
                            }
                        }
                    }
                }
                catch (SqlException err)
                {
                    // Violations go into businessResult and the caller gets null.
                    SqlDataExceptionHandlerImageLibrary sqlErrorHandler = new SqlDataExceptionHandlerImageLibrary();
                    sqlErrorHandler.Analyze(err, businessResult);
                    return null;
                }
            }
            return images;
        }


        /// <summary>
        /// Chargement des images imposées
        /// </summary>
        /// <param name="businessResult">Le résultat des traitements pour remonter d'éventuelles violations.</param>
        /// <returns>La liste des identifiants des images imposées.</returns>
        public List<Guid> LoadDefaultAspectImageIds(out BusinessResult businessResult)
        {
            List<Guid> imageIds = new List<Guid>();
            businessResult = new BusinessResult();

            // Selects images flagged IsInAspectLookup = 1 in either domain, rich images first and
            // then by name; only the Id column is read back.
            string query = @"    SELECT  PV.Image.Id,
                            PV.Image.Name,
                            PV.Image.IsRichImage
                    FROM PV.Image
                    WHERE (PV.Image.DomainId = @DomainId  OR PV.Image.DomainId = @LanlavikDomainId)
                    AND PV.Image.IsInAspectLookup = 1
                    order by PV.Image.IsRichImage DESC, PV.Image.Name ASC;";

            using (Connect connect = new Connect())
            {
                connect.Open();
                try
                {
                    using (SqlCommand command = connect.CreateSqlCommand(query))
                    {
                        command.Parameters.Clear();
                        command.Parameters.Add(SqlQueryService.CreateDomainIdParameter());
                        command.Parameters.Add(SqlQueryService.CreateLanlavikDomainIdParameter("@LanlavikDomainId"));
                        using (SqlDataReader dataReader = command.ExecuteReader())
                        {
                            while (dataReader.Read())
                            {
                                Guid imageId = SqlQueryService.GetGuidFromDataReader(dataReader, "Id");
                                // Contains skips a repeated id and keeps its first position, so
                                // the list stays in query order; the check is a linear scan for
                                // each row.
                                if (!imageIds.Contains(imageId))
                                {
                                    imageIds.Add(imageId);
                                }
                            }
                        }
                    }
                }
                catch (SqlException err)
                {
                    SqlDataExceptionHandlerImageLibrary sqlErrorHandler = new SqlDataExceptionHandlerImageLibrary();
                    sqlErrorHandler.Analyze(err, businessResult);
                    // As in the other loaders, a caught SqlException yields violations and null.
                    return null;
                }
            }
            // An empty list means no image is flagged; null comes only after a caught
            // SqlException.
            return imageIds;
        }

        #endregion
    }
}
