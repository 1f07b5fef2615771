namespace Lanlavik.PV.Common.Parcels
{
    /// <summary>
    /// The organic-farming conduct of a plot (PV.PlotDescription.OrganicAgricultureConductId), with the values of the
    /// ParcelActivity service's enum of the same name: conversion years C1 to C3, then organic (AB).
    /// </summary>
    public enum OrganicAgricultureConduct
    {
        C1 = 1,
        C2 = 2,
        C3 = 3,
        AB = 4,
    }
}
