using System;
using System.Globalization;
using Lanlavik.PV.Common.List.HarvestYear;

namespace Lanlavik.PV.Core.Printing.ExternalTechnicalItinerary
{
   public static class ExternalTechnicalItineraryRule
  {
      /// <summary>
      /// Determine if the commands CanExecute is true.
      /// </summary>
      /// <param name="isRealizedAction">true if the action is realized</param>
      /// <param name="isPlannedAction">true if the action is planned</param>
      /// <param name="defaultCanExecute">CanExecute function</param>
      /// <returns>true if he command is executable</returns>
      public static bool PrintingCommandsCanExecute( bool isRealizedAction, bool isPlannedAction, Func<bool> defaultCanExecute )
      {
          // At least one status must be selected before the default predicate is even evaluated.
          return ( isRealizedAction || isPlannedAction ) && defaultCanExecute();
      }

      /// <summary>
      /// Get the string value which will be printed
      /// </summary>
      /// <param name="dateToDate">true if the date to date is checked</param>
      /// <param name="lookupHarvestYear">The selected harvest year</param>
      /// <returns>The string value which will be printed</returns>
      public static string GetHarvestLabelYear( bool dateToDate, LookupHarvestYear lookupHarvestYear )
      {
          string harvestYear = string.Empty;

          if( lookupHarvestYear != null )
          {
              // A null harvest year leaves the label argument as an empty string.
              harvestYear = lookupHarvestYear.YearId.ToString( CultureInfo.InvariantCulture );
          }

          // The same year value feeds both the harvest-year label and the date-to-date label; only
          // the resource key changes.
          if( !dateToDate ) //Harvest year
          {
              return ApplicationResources.Instance.GetString( "Core.Printing.ExternalTechnicalItinerary.ExternalTechnicalItineraryPrintingForm.HarvestLabel", harvestYear );
          }
          return ApplicationResources.Instance.GetString( "Core.Printing.ExternalTechnicalItinerary.ExternalTechnicalItineraryPrintingForm.DateToDate", harvestYear );
      }

      /// <summary>
      /// Determines if at least one of the two status type(Planned action or Realized action) is checked
      /// </summary>
      /// <param name="isRealizedAction">true if the action is realized</param>
      /// <param name="isPlannedAction">true if the action is planned</param>
      /// <returns>true if at least one of the two status type(Planned action or Realized action) is checked, false otherwise</returns>
      public static bool AreActionStatusesValid( bool isRealizedAction, bool isPlannedAction )
      {
          return isRealizedAction || isPlannedAction;
      }

      /// <summary>
      /// Initialize the starting date with the current day
      /// </summary>
      /// <returns>The starting date</returns>
      public static DateTime InitializeStartingDate()
      {
          return InitializeStartingDate( DateTime.Now );
      }

      /// <summary>
      /// Initialize the starting date with the value passed in parameter
      /// </summary>
      /// <returns>The starting date</returns>
      public static DateTime InitializeStartingDate( DateTime date )
      {
          // In case of 29th February we need to substract only one year.
          return new DateTime( date.Year - 1, date.Month, ( date.Month == 2 && date.Day == 29 ? 28 : date.Day ) );
      }

      /// <summary>
      /// Initialize the ending date with the current day
      /// </summary>
      /// <returns>The ending date</returns>
      public static DateTime InitializeEndingDate()
      {
          // Unlike the starting date, this carries no time part.
          return DateTime.Today;
      }
  }
}
