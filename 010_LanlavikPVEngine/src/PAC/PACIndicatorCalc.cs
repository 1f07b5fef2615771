/*
 * Computes PAC indicator values for one farm and harvest year and writes them into the indicator's
 * CalcData. Execute stores the indicator, then fills the cultivated arable surface and then the
 * STA IAE surface. Each input figure is a lazy property: on first read it loads through PACDal or
 * FarmCalculatedPropertiesDalService, but only when both ids are set and BR reports success. Their
 * setters let a test supply values without a database. All loads share Connect and BR, so once BR
 * reports failure, later loads are skipped.
 */
using Lanlavik.Data;
using Lanlavik.Data.SqlClient;
using Lanlavik.Progiciel.Data;
using Lanlavik.PV.Common.DalTools;
using Lanlavik.PV.Engine.DataAccess.PAC;
using Lanlavik.PV.Engine.PAC;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Decimal = System.Decimal;
using Lanlavik.PV.Engine.DataAccess;

namespace Lanlavik.PV.Engine.PAC
{
    public class PACIndicatorCalc
    {
        /// <summary>
        /// Both coefficient arrays are indexed by IAE id minus 1 in IAESurface.
        /// </summary>
        private IaeCoefValue[] _qtyCoefIae;
        private IaeCoefValue[] _qtyCoefIaeSTA;
        private BusinessResult _businessResult;
        /// <summary>
        /// Null means not loaded yet; a loaded or set value, 0 included, is kept and never
        /// reloaded.
        /// </summary>
        private decimal? _arableSurface;
        private decimal? _sau;

        /// <summary>
        /// Get set the connection
        /// </summary>
        public Connect Connect { get; set; }

        /// <summary>
        /// Get the arable surface, or set it if used to test the engine
        /// </summary>
        public decimal ArableSurface
        {
            get
            {
                // When the load is skipped because an id is empty or BR reports failure, the
                // getter returns 0 and tries again on the next read.
                if (_arableSurface == null && !GuidHelper.IsNullOrEmpty(HarvestYearId) && !GuidHelper.IsNullOrEmpty(FarmId) && BR.IsSuccess)
                {
                    _arableSurface = PACDal.LoadArableSurface(Connect, FarmId, HarvestYearId, BR);
                }
                return _arableSurface.GetValueOrDefault();
            }
            set
            {
                _arableSurface = value;
            }
        }

        /// <summary>
        /// Get the IAE coef list for farm, or set it if used to test the engine
        /// </summary>
        public IaeCoefValue[] QtyCoefIae
        {
            get
            {
                // An empty array counts as not loaded, so a set or loaded empty array triggers a
                // new load on each read while the conditions hold.
                if ((_qtyCoefIae == null || (_qtyCoefIae != null && _qtyCoefIae.Length <= 0)) && !GuidHelper.IsNullOrEmpty(HarvestYearId) && !GuidHelper.IsNullOrEmpty(FarmId) && BR.IsSuccess)
                {
                    _qtyCoefIae = FarmCalculatedPropertiesDalService.GetIaeValues(HarvestYearId, FarmId, false, Connect, BR);
                }
                return _qtyCoefIae;
            }
            set
            {
                _qtyCoefIae = value;
            }
        }

        /// <summary>
        /// Get the IAE coef list for farm (on STA), or set it if used to test the engine.
        /// </summary>
        public IaeCoefValue[] QtyCoefIaeSTA
        {
            get
            {
                if ((_qtyCoefIaeSTA == null || (_qtyCoefIaeSTA != null && _qtyCoefIaeSTA.Length <= 0)) && !GuidHelper.IsNullOrEmpty(HarvestYearId) && !GuidHelper.IsNullOrEmpty(FarmId) && BR.IsSuccess)
                {
                    // true asks for the STA variant of the IAE values, while QtyCoefIae passes
                    // false.
                    _qtyCoefIaeSTA = FarmCalculatedPropertiesDalService.GetIaeValues(HarvestYearId, FarmId, true, Connect, BR);
                }
                return _qtyCoefIaeSTA;
            }
            set
            {
                _qtyCoefIaeSTA = value;
            }
        }

        /// <summary>
        /// Get/Set HarvestYearId
        /// </summary>
        public Guid HarvestYearId { get; set; }

        /// <summary>
        /// Get/Set FarmId
        /// </summary>
        public Guid FarmId { get; set; }

        /// <summary>
        /// Set/Get BusinessResult
        /// </summary>
        public BusinessResult BR
        {
            get
            {
                if (_businessResult == null)
                {
                    _businessResult = new BusinessResult();
                }

                return _businessResult;
            }

            set
            {
                _businessResult = value;
            }
        }

        /// <summary>
        /// Get the sau, or set it if used to test the engine
        /// </summary>
        public decimal Sau
        {
            get
            {
                if (_sau == null && !GuidHelper.IsNullOrEmpty(HarvestYearId) && !GuidHelper.IsNullOrEmpty(FarmId) && BR.IsSuccess)
                {
                    _sau = PACDal.LoadSauSurface(FarmId, HarvestYearId, Connect, BR);
                }
                return _sau.GetValueOrDefault();
            }
            set
            {
                _sau = value;
            }
        }

        public void Execute(PACIndicator pacIndicator)
        {
            if (pacIndicator.CalcData == null)
            {
                pacIndicator.CalcData = new PACIndicatorCalcData();
            }
            // The private steps read _pacIndicator, so it must be assigned before they run.
            _pacIndicator = pacIndicator;

            CultivatedArableSurface();
            IAE_STA();
        }

        /// <summary>
        /// Indicator being computed; Execute sets it and the private step methods share it.
        /// </summary>
        private PACIndicator _pacIndicator;

        private void CultivatedArableSurface()
        {
            // Example: an ArableSurface of 50 with an ExcludedCultivatedArableSurface of 8 gives
            // 42.
            _pacIndicator.CalcData.CultivatedArableSurface = ArableSurface - _pacIndicator.ReadData.ExcludedCultivatedArableSurface;
        }
        private void IAE_STA()
        {
            // When either array is null or empty, IAE_STA in CalcData keeps its previous value.
            if (QtyCoefIaeSTA is not null && QtyCoefIaeSTA.Length > 0 && QtyCoefIae is not null && QtyCoefIae.Length > 0)
            {
                _pacIndicator.CalcData.IAE_STA = IAESurface(null, null, true);
            }
        }

        /// <summary>
        /// Sums Value × Coefficient × weight over IAE ids 1 to the length of QtyCoefIaeSTA. Ids in
        /// iaeIdsWithA weigh 10000 and the others weigh 1. Value comes from the STA array when
        /// onSTA is true, but Coefficient always comes from QtyCoefIae, so QtyCoefIae must hold at
        /// least as many entries as QtyCoefIaeSTA.
        /// </summary>
        private decimal IAESurface(List<int> includedIds, List<int> excludedIds, bool onSTA)
        {
            decimal farmValue = 0;
            if(QtyCoefIaeSTA is not null && QtyCoefIaeSTA.Length > 0 && QtyCoefIae is not null && QtyCoefIae.Length > 0)
            {
                var iaeIdsWithA = new List<int>()
                                    {
                                        2,3,6,9,11,17,21,22,23,24,25
                                    };


                Dictionary<int, int> weightsCoef = new Dictionary<int, int>();
                for (int i = 1; i <= QtyCoefIaeSTA.Length; i++)
                {
                    weightsCoef.Add(i, iaeIdsWithA.Contains(i) ? 10000 : 1);  //10000 in case of iae coef that would be prorata with a P"X" in groupX
                }


                //test mecanism with included and excludedIds
                if (includedIds?.Count > 0)
                {
                    // Filtering runs on the weights already built, so an included id above the STA
                    // array length is simply absent.
                    weightsCoef = weightsCoef.Where(pair => includedIds.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
                }
                if (excludedIds?.Count > 0)
                {
                    weightsCoef = weightsCoef.Where(pair => !excludedIds.Contains(pair.Key)).ToDictionary(pair => pair.Key, pair => pair.Value);
                }

                IaeCoefValue[] coefs;
                if (onSTA)
                {
                    coefs = QtyCoefIaeSTA;
                }
                else
                {
                    coefs = QtyCoefIae;
                }

                // is possible that weightsCoef is empty
                foreach (var coefWeight in weightsCoef)
                {
                    // Example: id 2 has weight 10000, so a Value of 0.5 and a Coefficient of 3 add
                    // 15000; id 1 has weight 1, so the same figures add 1.5.
                    farmValue += coefs[coefWeight.Key - 1].Value * QtyCoefIae[coefWeight.Key - 1].Coefficient * coefWeight.Value;
                }
            }
            
            return farmValue;
        }


    }
}
