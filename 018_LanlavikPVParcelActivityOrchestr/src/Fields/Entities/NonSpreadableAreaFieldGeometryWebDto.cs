namespace Lanlavik.PV.ParcelActivity.Orchestrator.Fields.Entities;
