// Stand-in for the Fertilizing API, on 127.0.0.1:<PortBase+4> (5194): the fertilisation decision-tool data of plots, under
// /fertilizing/{kind} (setting Urls:Fertilizing:FertilizingPlotsDecisionToolDataV2 =
// http://127.0.0.1:5194/fertilizing/plots-decision-tool-data). Same routes as the Resource API stand-in's items:
//   PUT  /fertilizing/{kind}   body [ {"id":..,"fieldId":..,"isIntercropping":..,"nDoseAdvised":..,"frequency":..}, ... ]
//   POST /fertilizing/{kind}/filters?Page=&Limit=   body {"fieldIds":[...]}: a page of the items of those fields.
public static class FertilizingApi
{
    public static WebApplication MapFertilizingApi(this WebApplication app, int port)
    {
        ItemStore.Map(app, $"*:{port}", "/fertilizing/{kind}");
        return app;
    }
}
