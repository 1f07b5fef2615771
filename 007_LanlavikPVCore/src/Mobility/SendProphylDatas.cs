/*
 * Sends prophylaxis data for a set of field ids through an IProphylManagerService and turns the
 * reply into a result that shows, for each requested field, whether the send succeeded. It also
 * collects error entries from failed items and business violations. The service is either injected
 * and left to its owner, or created by the parameterless constructor and disposed after Run.
 */
using Lanlavik.PV.Common.Mobility.SmartSync;
using Lanlavik.PV.Common.Prophyl;
using Lanlavik.PV.Core.Prophyl;
using System;
using System.Linq;

namespace Lanlavik.PV.Core.Mobility
{
    public class SendProphylDatas : MobileServiceBase<SendProphylDatasParams, SendProphylDatasResult>
    {
        private IProphylManagerService prophylManagerService;
        /// <summary>
        /// True only when this instance owns the service; the one-argument constructor leaves it
        /// false.
        /// </summary>
        private readonly bool _shouldDispose;

        public SendProphylDatas(IProphylManagerService prophylManagerService)
        {
            this.prophylManagerService = prophylManagerService;
        }

        /// <summary>
        /// The created service is marked as owned, so Run disposes it.
        /// </summary>
        public SendProphylDatas() : this(CreateProphylManagerService(), shouldDispose: true) { }

        private static IProphylManagerService CreateProphylManagerService()
        {
            IProphylManagerService svc = null;
            try
            {
                svc = new ProphylManagerService();
                return svc;
            }
            catch
            {
                (svc as IDisposable)?.Dispose();
                throw;
            }
        }

        public SendProphylDatas(IProphylManagerService prophylManagerService, bool shouldDispose)
            : this(prophylManagerService)
        {
            this._shouldDispose = shouldDispose;
        }

        public override SendProphylDatasResult Run(SendProphylDatasParams param)
        {
            try
            {
                AfterTokenAuthentication();

                   
                var prophylResult = prophylManagerService.SendData(param.FieldIds, param.RecordingFinished);

                SendProphylDatasResult result = new SendProphylDatasResult();

                // Builds one entry per distinct requested field, each starting as failed. The
                // Exists check drops duplicate ids, so FieldIds [A, B, A] gives two entries, A and
                // B.
                foreach (Guid fieldId in param.FieldIds)
                {
                    if (!result.Results.Exists(r => r.FieldId == fieldId))
                    {
                        result.Results.Add(new ProphylResults { FieldId = fieldId, IsOK = false });
                    }
                }

                if (prophylResult.Value != null && prophylResult.Value.Count > 0)
                {
                    foreach (ProphylResult resultItem in prophylResult.Value)
                    {
                        // An item with an error other than Ok adds an error entry and does not
                        // mark its field as OK. The entry uses the enum name when no code is given
                        // and a default French message when no message is given.
                        if (resultItem.Error.HasValue && resultItem.Error.Value != ProphylResult.ProphylError.Ok)
                        {
                            result.Errors.Add(new SendProphylDatasError
                            {
                                Code = resultItem.Code ?? resultItem.Error.Value.ToString(),
                                Message = resultItem.Message ?? "Une erreur s'est produite lors de l'envoi.",
                                FieldId = resultItem.PlotId
                            });
                            continue;
                        }

                        // An item without an error marks its field OK only when that field was
                        // requested, and plot ids outside FieldIds are ignored. For example, a
                        // success item for A sets A to true and leaves B false.
                        if (resultItem.PlotId.HasValue)
                        {
                            var existingResult = result.Results.Find(r => r.FieldId == resultItem.PlotId.Value);
                            if (existingResult != null)
                            {
                                existingResult.IsOK = true;
                            }
                        }
                    }
                }
                // Each business violation becomes an error entry with no field id.
                if (prophylResult.Violations != null && prophylResult.Violations.Count > 0)
                {
                    result.Errors.AddRange(prophylResult.Violations.Select(v => new SendProphylDatasError
                    {
                        Code = v.ErrorKind.ToString(),
                        Message = v.Message ?? "Une violation métier s'est produite."
                    }));
                }
                return result;
            }
            finally
            {
                // Runs whether SendData succeeds or throws, and disposes the service only when
                // this instance owns it.
                if (this._shouldDispose)
                {
                    (prophylManagerService as IDisposable)?.Dispose();
                }
            }
        }
    }
}
