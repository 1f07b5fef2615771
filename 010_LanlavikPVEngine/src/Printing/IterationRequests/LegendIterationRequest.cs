/*
 * Supplies the "Carte_Legende" map legend iteration with a fixed in-memory table and runs no
 * query. Each request gets 256 rows over seven columns: six string columns and one Stream column
 * for the image. Every cell is left null. InitCycleWithParameters sets up no cycle and always
 * reports a null context id.
 */
using Lanlavik.PV.Common;
using Lanlavik.PV.Engine.Printing.IterationParameters;
using Lanlavik.Reporting.Data.Behaviors.Request;
using System;
using System.Collections.Generic;
using System.IO;

namespace Lanlavik.PV.Engine.Printing.IterationRequests
{
    /// <summary>
    /// LegendIterationRequest
    /// </summary>
    public class LegendIterationRequest : IterationRequestBase
    {
        #region Public Properties

        /// <summary>
        /// Name
        /// </summary>
        public override string Name
        {
            get { return StaticName; }
        }

        /// <summary>
        /// Name static
        /// </summary>
        public static string StaticName
        {
            get { return "Carte_Legende"; }
        }

        /// <summary>
        /// Parameters
        /// </summary>
        public MapParameters Parameters
        {
            get;
            set;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// NeedIterationData
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        /// <returns></returns>
        public override bool NeedIterationData(object sender, NeedIterationDataEventArgs e)
        {
            // Unlike the other requests, a name mismatch returns true at once without calling
            // NeedOtherIteration.
            if (e.Iteration.Name != this.Name)
                return true;

            // These seven columns define the reader's schema. Their order matches the positions in
            // each row array, so row values must be placed in this order.
            List<DataReaderColumn> lstDataReaderColumns = new List<DataReaderColumn>
            {
                new DataReaderColumn("CARTE_LEGENDE_TITRE", typeof(string)),
                new DataReaderColumn("CARTE_LEGENDE_LIBELLE", typeof(string)),
                new DataReaderColumn("CARTE_LEGENDE_MESURE_UNITE", typeof(string)),
                new DataReaderColumn("CARTE_LEGENDE_MESURE_VALEUR", typeof(string)),
                new DataReaderColumn("CARTE_LEGENDE_RATIO_UNITE", typeof(string)),
                new DataReaderColumn("CARTE_LEGENDE_RATIO_VALEUR", typeof(string)),
                new DataReaderColumn("CARTE_LEGENDE_IMAGE", typeof(Stream))
            };

            List<object[]> crops = new List<object[]>();

            // Retourne toujours 256 lignes pour afficher la palette de couleur
            for (int i = 0; i < 256; i++)
            {
                // Each row is an array sized to the column count, so each of the 256 rows holds
                // seven null values.
                crops.Add(new object[lstDataReaderColumns.Count]);
            }

            //Renvoi du datasource
            e.DataSource = new DataReaderWrapper(crops, lstDataReaderColumns);
            // IsDataCompleted is set to true on the event before returning.
            e.IsDataCompleted = true;
            return true;
        }

        /// <summary>
        /// InitCycleWithParameters
        /// </summary>
        public override void InitCycleWithParameters(Reporting.Data.ReportDescription.Iteration iteration, out Guid? idForDataContext)
        {
            // There is no parent record to read, so no context id is provided and CycleIds is not
            // touched.
            idForDataContext = null;
        }

        #endregion
    }
}
