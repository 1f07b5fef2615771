/*
 * Checks the SELECT and FROM text that QueryResourceManager appends to a shared StringBuilder to
 * read a translated label from IW.ResourceString. AppendLineSelect writes the label column, and
 * AppendLineFrom writes a LEFT OUTER JOIN on the resource id, language and country. For a language
 * other than French, a second join on the French rows supplies the fallback through ISNULL.
 */
using System.Text;
using Lanlavik.PV.Common.DalTools;
using Xunit;

namespace Lanlavik.PV.Common.Server.Tests;

// The resource-label joins that the DAL queries append to read a translated label.
public class QueryResourceManagerTests
{
    [Fact]
    public void OtherLanguageReadsTheLabelWithAFrenchFallback()
    {
        var sb = new StringBuilder();
        // The country G'B appears lowercased in the SQL literal, with its quote doubled.
        var manager = new QueryResourceManager(sb, "PV.Unit", "U_Res", "NameResourceId", "en", "G'B");

        manager.AppendLineSelect();
        manager.AppendLineFrom();
        string sql = sb.ToString();

        Assert.True(manager.GetHasFrJoinQuery());
        Assert.Contains("ISNULL(U_Res.Text, U_Res_fr.Text) AS U_ResLabel", sql);
        Assert.Contains("LEFT OUTER JOIN IW.ResourceString U_Res\nON U_Res.ResourceId = PV.Unit.NameResourceId AND U_Res.LanguageId = 'en' AND U_Res.CountryId = 'g''b' AND U_Res.Target = '<Vide>'", sql);
        Assert.Contains("LEFT OUTER JOIN IW.ResourceString U_Res_fr", sql);
        Assert.Contains("U_Res_fr.LanguageId = 'fr' AND U_Res_fr.CountryId = 'fr'", sql);
    }

    [Fact]
    public void FrenchReadsTheLabelWithOneJoinWhateverTheCase()
    {
        var sb = new StringBuilder();
        // FR and fr are matched without regard to case, so French is detected and no fallback join
        // is added.
        var manager = new QueryResourceManager(sb, "PV.Unit", "U_Res", "NameResourceId", "FR", "fr");

        manager.AppendLineSelect();
        manager.AppendLineFrom();
        string sql = sb.ToString();

        Assert.False(manager.GetHasFrJoinQuery());
        Assert.StartsWith("U_Res.Text AS U_ResLabel", sql);
        Assert.DoesNotContain("U_Res_fr", sql);
        Assert.Contains("U_Res.LanguageId = 'fr' AND U_Res.CountryId = 'fr'", sql);
    }
}
