/*
 * Adapts the action-selection report to the work plan. InitParameters loads the work plan printing
 * settings for the current document and builds WorkPlanDocumentParameters from them. These hold
 * the contact details (names, address, phones, approval number) loaded for the settings' ETAId and
 * a text made from the protective equipment flags. InitIterationParametersDic then replaces the
 * action iteration's parameters with ActionIterationParameters carrying that ETAId and the default
 * harvest year. The cast there needs SpecificParameters to hold the object set by InitParameters.
 */
using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Engine.Printing.IterationParameters;

namespace Lanlavik.PV.Engine.Printing
{
    public class WorkPlanReportingRequest : ActionSelectionReportingRequest
    {
        public override void InitIterationParametersDic()
        {
            // The base fills the dictionary first; if it added no action entry, nothing is
            // replaced.
            base.InitIterationParametersDic();

            IterationParametersBase actionIterationParams;
            ActionIterationParameters actionIterationParameters;
            WorkPlanDocumentParameters workPlanDocumentParameters = (WorkPlanDocumentParameters)SpecificParameters;

            if (IterationParametersDic.TryGetValue(ActionIterationRequest.StaticName, out actionIterationParams))
            {
                // The selection and sorted columns of the existing entry are kept; only the ETAId
                // and the harvest year are added.
                actionIterationParameters = new ActionIterationParameters
                {
                    ETAId = workPlanDocumentParameters.ETAId,
                    HarvestYearId = this.DocumentParameters.DefaultFilterSettings.HarvestYearId,
                    SelectedIds = actionIterationParams.SelectedIds,
                    SortedColumns = actionIterationParams.SortedColumns,
                };
                // Remove followed by Add replaces the entry under the same key.
                IterationParametersDic.Remove(ActionIterationRequest.StaticName);
                IterationParametersDic.Add(ActionIterationRequest.StaticName, actionIterationParameters);
            }
           
        }

        public override void InitParameters(DocumentParametersBase documentParameters)
        {
            base.InitParameters(documentParameters);

            PrintingSettingsService.WorkPlanPrintingSettings workPlanPrintingSettings = 
                new PrintingSettingsService.PrintingSettingsService().LoadWorkPlanPrintingSettings(this.CurrentDocumentId, documentParameters.PrintingSettingContextLevel)?.Value;

            Guid? eTAId = null;
            WorkPlanDocumentParameters workPlanDocumentParameters = null;
            string personalProtectiveEquipmentInfo = string.Empty;
            if(workPlanPrintingSettings != null)
            {
                eTAId = workPlanPrintingSettings.ETAId;

                // Contact details are loaded only for a set ETAId. Otherwise an empty parameters
                // object is used, so the ETAId and the equipment text are still kept.
                if (!Lanlavik.GuidHelper.IsNullOrEmpty(workPlanPrintingSettings.ETAId))
                {
                    BusinessResult businessResult;
                    workPlanDocumentParameters = PrintingSettingsService.WorkPlanPrintingSettingsDalService.LoadWorkPlanWorkProviderInfos(workPlanPrintingSettings.ETAId.Value, null, out businessResult);
                }
                else
                {
                    workPlanDocumentParameters = new WorkPlanDocumentParameters();
                }

                // The seven equipment flags are turned into one text by the resource helper.
                personalProtectiveEquipmentInfo = Common.Printing.ResourceHelper.GetPersonalProtectiveEquipmentInfo(
                    new Common.Printing.WorkPlan.PersonalProtectiveEquipmentParameter()
                    {
                        Apron = workPlanPrintingSettings.Apron,
                        Hood = workPlanPrintingSettings.Hood,
                        Coverall = workPlanPrintingSettings.Coverall,
                        RespiratorMask = workPlanPrintingSettings.RespiratorMask,
                        Boots = workPlanPrintingSettings.Boots,
                        Gloves = workPlanPrintingSettings.Gloves,
                        Goggles = workPlanPrintingSettings.Goggles
                    }
                );
            }

            // A null result from the contact lookup falls to the else branch, which keeps only the
            // equipment text and drops the ETAId.
            if (workPlanDocumentParameters != null)
            {
                this.SpecificParameters = new WorkPlanDocumentParameters()
                {
                    ETAId = eTAId,
                    Adress = workPlanDocumentParameters.Adress,
                    AdressComplement = workPlanDocumentParameters.AdressComplement,
                    City = workPlanDocumentParameters.City,
                    MobilePhone = workPlanDocumentParameters.MobilePhone,
                    FirstName = workPlanDocumentParameters.FirstName,
                    ApprovalNumber = workPlanDocumentParameters.ApprovalNumber,
                    LastName = workPlanDocumentParameters.LastName,
                    PostalCode = workPlanDocumentParameters.PostalCode,
                    Telephone = workPlanDocumentParameters.Telephone,
                    PersonalProtectiveEquipmentInfo = personalProtectiveEquipmentInfo

                };
            }
            else
            {
                this.SpecificParameters = new WorkPlanDocumentParameters()
                {
                    PersonalProtectiveEquipmentInfo = personalProtectiveEquipmentInfo
                };
            }
        }     
    }

}
