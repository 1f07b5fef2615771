using Lanlavik.Data;
using Lanlavik.PV.Common.Spotifarm.Biomass;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Lanlavik.PV.Core.Spotifarm.Biomass
{
    /// <summary>
    /// Builds message results to display to the end-user.
    /// </summary>
    internal class MessageBuilder
    {
        private readonly Func<string, string> _getString;
        private readonly StringBuilder _sb = new StringBuilder();
        /// <summary>
        /// When there is exactly one error, these keys switch to a "_Single" resource variant that
        /// is formatted with the plot name instead of the count.
        /// </summary>
        private static readonly List<string> _pluralizedResourceKeys = new List<string>(   // Contextual pluralization for these keys
            new string[] {
                "Core.Fertilizing.InputFertiForm.BiomassSpotifarmSelectedCropError",
                "Core.Fertilizing.InputFertiForm.BiomassSpotifarmSelectedCanolaNBalanceStartNAbsKindError",
                "Core.Fertilizing.InputFertiForm.BiomassSpotifarmUnknownPlotPV",
                "Core.Fertilizing.InputFertiForm.BiomassSpotifarmNoBiomassForPlot",
                "Core.Fertilizing.InputFertiForm.BiomassSpotifarmNoSpotifarmPlot"
            });

        public MessageBuilder(Func<string, string> getString)
        {
            _getString = getString;
        }

        /// <summary>
        /// Adds a resource message to the inner string builder.
        /// </summary>
        /// <param name="resourceKey"></param>
        /// <returns></returns>
        public MessageBuilder AddGeneralMessage(string resourceKey)
        {
            _sb.AppendMessage(_getString(resourceKey));
            return this;
        }

        /// <summary>
        /// Adds a carriage return at the end of the builder results.
        /// </summary>
        /// <returns></returns>
        public MessageBuilder AddEmptyLine()
        {
            _sb.AppendLine();
            return this;
        }

        /// <summary>
        /// Consumes the collection of selection validation errors to create an error message.
        /// </summary>
        /// <param name="errors"></param>
        /// <returns></returns>
        public MessageBuilder AddValidationSelectionErrors(IReadOnlyCollection<ValidationError> errors)
        {
            // Errors without invalid plots are skipped; for the rest, only the first plot's name
            // is used, and only when that error has a single plot.
            foreach (var error in errors.Where(g => g.InvalidPlots.Any()))
            {
                var resKey = error.ResourceKey;
                var countErrors = error.InvalidPlots.Count;
                var (_, plotName) = error.InvalidPlots.First();
                _sb.AppendMessage(FormatErrorMessage(resKey, countErrors, plotName));
            }

            return this;
        }

        /// <summary>
        /// Adds number of plots to send to Spotifarm to the inner string builder.
        /// </summary>
        /// <param name="plotsSent"></param>
        /// <returns></returns>
        public MessageBuilder AddPlotsSentMessage(int plotsSent)
        {
            _sb.AppendMessage($"{_getString("Core.Fertilizing.InputFertiForm.BiomassSpotifarmPlotsSent")} : {plotsSent}");
            return this;
        }

        /// <summary>
        /// Adds number of plots unchanged after Spotifarm calculation.
        /// </summary>
        /// <param name="unchangedPlots"></param>
        /// <returns></returns>
        public MessageBuilder AddUnchangedPlotsMessage(int unchangedPlots)
        {
            if (unchangedPlots > 0)
            {
                _sb.AppendMessage($"{_getString("Core.Fertilizing.InputFertiForm.BiomassSpotifarmPlotsUnchanged")} : {unchangedPlots}");
            }
            return this;
        }

        /// <summary>
        /// Adds number of plots whose winter entry date has been updated.
        /// </summary>
        /// <param name="winterEntryUpdates"></param>
        /// <returns></returns>
        public MessageBuilder AddWinterEntryUpdatesMessage(int winterEntryUpdates)
        {
            if (winterEntryUpdates > 0)
            {
                _sb.AppendMessage($"{_getString("Core.Fertilizing.InputFertiForm.BiomassSpotifarmPlotsUpdatedWinterEntry")} : {winterEntryUpdates}");
            }
            return this;
        }

        /// <summary>
        /// Adds number of plots whose winter exit date has been updated.
        /// </summary>
        /// <param name="winterExitUpdates"></param>
        /// <returns></returns>
        public MessageBuilder AddWinterExitUpdatesMessage(int winterExitUpdates)
        {
            if (winterExitUpdates > 0)
            {
                _sb.AppendMessage($"{_getString("Core.Fertilizing.InputFertiForm.BiomassSpotifarmPlotsUpdatedWinterExit")} : {winterExitUpdates}");
            }
            return this;
        }

        /// <summary>
        /// Adds error messages results from Spotifarm.
        /// </summary>
        /// <param name="errors"></param>
        /// <returns></returns>
        public MessageBuilder AddErrorsDetails(IReadOnlyCollection<PlotDataResult> errors)
        {
            // Nothing is added if the list is empty or if any entry has a status other than Error.
            if (errors.Count == 0) { return this; }
            if (!errors.All(r => r.Status == PlotBiomassStatus.Error)) { return this; }

            _sb.AppendMessage($"{_getString("Core.Fertilizing.InputFertiForm.BiomassSpotifarmPlotsNotUpdated")} : {errors.Count}");
            // Error codes that map to the same resource are merged into one line; for example,
            // MissingBiomass and NoBiomassData both count toward
            // "BiomassSpotifarmNoBiomassForPlot".
            errors.GroupBy(pe => MapErrorToRessource(pe.ErrorCode.Error))
                  .Where(g => g.Any())
                  .ToList()
                  .ForEach(e =>
                  {
                      var countErrors = e.Count();
                      var plot = e.First();
                      _sb.AppendMessage($" - {FormatErrorMessage(e.Key, countErrors, plot.PlotName)}");
                  });
            
            return this;
        }

        /// <summary>
        /// Replaces inner {0} in resource string with the count of errors (if not 1) or the plot name (existing plot to process or disable).
        /// </summary>
        /// <param name="resKey"></param>
        /// <param name="countErrors"></param>
        /// <param name="plotName"></param>
        /// <returns></returns>
        private string FormatErrorMessage(string resKey, int countErrors, string plotName)
        {
            // The global error message takes no count or plot name, so its placeholder is filled
            // with an empty string.
            if (resKey == "Core.Fertilizing.InputFertiForm.BiomassSpotifarmGolobalError")
            {
                return string.Format(_getString(resKey), string.Empty);
            }

            var resKeyCtx = countErrors == 1 && _pluralizedResourceKeys.Contains(resKey) ? resKey + "_Single" : resKey;
            var resource = _getString(resKeyCtx);

            // For example, 3 errors give "{0}" = "3", while 1 error gives "{0}" = the plot name.
            return countErrors != 1 ? string.Format(resource, countErrors) : string.Format(resource, plotName);
        }

        /// <summary>
        /// Consumes business validation errors to fill results.
        /// </summary>
        /// <param name="errors"></param>
        /// <returns></returns>
        public MessageBuilder AddBusinesErrors(BusinessViolationCollection errors)
        {
            // Each violation can carry several resource keys; every one becomes its own line.
            errors.SelectMany(e => e.IdResource)
                  .Select(e => _getString(e))
                  .ToList()
                  .ForEach(e => _sb.AppendMessage(e));

            return this;
        }

        public static string MapErrorToRessource(BiomassErrorCode error)
        {
            // Any code not listed here falls back to the global error message.
            var resKey = error switch
            {
                BiomassErrorCode.SpotifarmUserNotManageFarm => "BiomassSpotifarmUserNotManageFarm",
                BiomassErrorCode.SpotifarmUnknownUserAuthenticated => "BiomassSpotifarmUnknownUserAuthenticated",
                BiomassErrorCode.UnknownPlot => "BiomassSpotifarmUnknownPlotPV",
                BiomassErrorCode.MissingBiomass => "BiomassSpotifarmNoBiomassForPlot",
                BiomassErrorCode.NoBiomassData => "BiomassSpotifarmNoBiomassForPlot",
                BiomassErrorCode.PlotNotFound => "BiomassSpotifarmNoSpotifarmPlot",
                BiomassErrorCode.UpdateBiomassFailed => "BiomassSpotifarmUpdateFailed",
                BiomassErrorCode.LoadBioDefaultProcFailed => "BiomassSpotifarmLoadBioDefaultError",
                _ => "BiomassSpotifarmGolobalError"
            };

            return $"Core.Fertilizing.InputFertiForm.{resKey}";
        }

        public string Build()
        {
            // Drops one trailing line break, such as the one AddEmptyLine leaves when nothing
            // follows it.
            ClearLastEmptyLine();
            return _sb.ToString();
        }

        public static implicit operator string(MessageBuilder builder)
        {
            return builder.Build();
        }

        private void ClearLastEmptyLine()
        {
            // The length check avoids reading past the start of a builder shorter than a newline.
            if (_sb.Length >= Environment.NewLine.Length &&
                _sb.ToString(_sb.Length - Environment.NewLine.Length, Environment.NewLine.Length) == Environment.NewLine)
            {
                _sb.Remove(_sb.Length - Environment.NewLine.Length, Environment.NewLine.Length);
            }
        }
    }
}
