/*
 * Prepares and launches a synchronization test for phyto entities, with one data set on a central
 * side and one on a local side. PrepareSyncPhytoData passes a new BusinessResult to the inherited
 * PrepareData. The class overrides the PrepareCentralData and PrepareLocalData hooks, and each
 * builds its own PhytoDataGenerationParameters with fixed Guid lists before handing it to a new
 * PhytoDataGenerationHelper. LaunchSyncPhytoTest passes one fixed machine id to the inherited
 * LaunchSynchro. The only state the class keeps is the _initFirstSynchro flag, which picks the
 * central id list, and the static trace flag set in the constructor; the class does not order its
 * two test methods itself.
 */
#region using

using System;
using System.Collections.Generic;
using Lanlavik.Data;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Core.Synchro;
using Lanlavik.PV.Engine.Contracts;
using Lanlavik.PV.Engine.Entities;
using Microsoft.VisualStudio.TestTools.UnitTesting;

#endregion

namespace Lanlavik.PV.Core.Supply.Phyto
{
    /// <summary>
    /// Summary description for SyncPhytoTest
    /// </summary>
    [TestClass]
    public class SyncPhytoTest : SyncUnitTestPVBase
    {
        /// <summary>
        /// Picks which fixed id list PrepareCentralData uses: the long list while true, the ten-id
        /// list while false. It starts true and is an instance field, so its value at
        /// data-preparation time is whatever this instance holds when the base class calls the
        /// override.
        /// </summary>
        bool _initFirstSynchro = true;

        /// <summary>
        /// MSTest builds a new instance of the test class for each test method it runs, so this
        /// constructor, and the setting inside it, runs again before every test.
        /// </summary>
        public SyncPhytoTest()
        {
            // UseTraceMode is set through the type name, not an instance, so the setting reaches
            // every user of LoadTestHelper in the process, not only this test. It stays set after
            // this test ends.
            LoadTestHelper.UseTraceMode = true;
        }

        /// <summary>
        /// Override of the base-class hook for the central data set; the helper calls below run in
        /// a fixed order, all on one shared parameters object. The businessResult argument is not
        /// read in this body, so results reach the caller only through whatever the helper and the
        /// parameters object do with UnitTestBase.
        /// </summary>
        protected override void PrepareCentralData(BusinessResult businessResult)
        {
            // A new helper is made on each call, so no helper state carries over between calls or
            // between the central and local sides.
            PhytoDataGenerationHelper phytoDataGenerationHelper = new PhytoDataGenerationHelper();
            // One parameters object is filled once and then shared by all three helper calls at
            // the end of this method. A change to any setting here affects the delete, the update
            // and the add alike.
            PhytoDataGenerationParameters phytoDataGenerationParameters = new PhytoDataGenerationParameters();
            // Hands the running test instance to the helper through the parameters object, so the
            // helper can reach the base-class members of this test.
            phytoDataGenerationParameters.UnitTestBase = this;

            // The same four settings appear in PrepareLocalData, so the central and local sides
            // are generated under matching options, apart from the names and ids set later. A
            // change to one side should be weighed against the other.
            phytoDataGenerationParameters.IsDefaultFilterSettingsInitializing = true;
            // Ten matches the length of the ten-id list in the else branch below and the length of
            // both lists in PrepareLocalData. The long list in the first branch holds more ids
            // than this count.
            phytoDataGenerationParameters.EntitiesCount = 10;
            // Set to true here and on the local side; the helper reads it, as this method does
            // not.
            phytoDataGenerationParameters.AreEntitiesLoading = true;
            // Kept false on both sides. The helper reads the value, and this class never changes
            // it after this line.
            phytoDataGenerationParameters.IsThinkTimeApplying = false;

            // The branch sets only PhytoIds. Every other setting above is the same on both paths,
            // so the flag changes which entities the helper is pointed at, not how it treats them.
            if (_initFirstSynchro)
            {
                // The list is built fresh on every call and assigned to the shared parameters
                // object, so the three helper calls below all work on this same sequence of ids.
                // Entries are written one per line in a fixed order, and a Guid string that fails
                // to parse makes the Guid constructor throw a FormatException before any helper
                // call runs. When adding or removing ids, keep each entry a complete Guid literal
                // followed by a comma. The blank line in the middle and the trailing comma after
                // the last entry are both allowed in a C# collection initializer and do not add
                // any element.
                phytoDataGenerationParameters.PhytoIds = new List<Guid> { new Guid("42BD49A8-A0B7-4E18-9F0D-46D9B3042942"),
                                                                        new Guid("E4FBF0B3-C7F3-4906-81BE-5BFF3D262264"),
                                                                        new Guid("9D2BABCB-D839-4F9C-B613-8442CC78706D"),
                                                                        new Guid("49B3B169-BD12-4CC5-9F7A-3B28EEE60F58"),
                                                                        new Guid("BF84D40D-7B6A-479E-A4CC-4043CA5B8756"),
                                                                        new Guid("138EA0AD-3D71-473F-9721-96FDA7612A11"),
                                                                        new Guid("CF09DCB5-0886-4F03-B61D-0813C4804006"),
                                                                        new Guid("FC34686B-249C-49AF-8374-01EC51FCDAF4"),
                                                                        new Guid("5470DD5A-03D1-4300-9E03-ACE271315FF9"),
                                                                        new Guid("1362809B-5CE7-4C5D-A7AE-1762BBF8948F"),
                                                                        new Guid("54F0DDB5-1193-474A-AE4C-7CC40193C649"),
                                                                        new Guid("C0CDBE9E-6136-4B57-B1AE-50018FD09F97"),
                                                                        new Guid("32E7BFDF-CCCD-404A-BD3C-D2AA9F7CD95B"),
                                                                        new Guid("D9F39B97-251C-4107-AE2E-277EB3D71569"),
                                                                        new Guid("0FA8C828-B51A-4C6F-BC21-B97D4885180F"),
                                                                        new Guid("B1118096-5193-436C-BD67-24DCF9CA3FA8"),
                                                                        new Guid("C1C4D6F8-6D4B-4121-A0A2-E0639328632B"),
                                                                        new Guid("59B4BBE9-8701-4BBA-8F00-4AD91C186CBD"),
                                                                        new Guid("42D69980-EB8C-4E2B-A16C-36182180D2CA"),
                                                                        new Guid("12B8799F-83FB-4F19-9F4A-9E4627326D6B"),
                                                                        new Guid("A1794F6D-F0E7-4065-9E5E-A1A5CD14A972"),
                                                                        new Guid("AD3DC214-1596-45E6-9BB9-774E4E3342FE"),
                                                                        new Guid("056FD10F-289D-4C8D-A651-B51245556AE8"),
                                                                        new Guid("0832716F-5922-4D23-A406-E2481BEFB066"),
                                                                        new Guid("5A499238-99AE-40B2-B73D-29D8FE9DF307"),
                                                                        new Guid("315329D9-70FA-46D7-9345-02A7154148EA"),
                                                                        new Guid("FB8C5BB8-2D5B-4D0D-AB4F-8719636386FB"),
                                                                        new Guid("5FBC8CD3-6FD6-488C-90DC-BE198DE227FE"),
                                                                        new Guid("1DC9182A-C704-421D-8A9C-43CD91312B98"),
                                                                        new Guid("57D4B7A5-B803-4533-A4DE-2E5BE2EC7B70"),
                                                                        new Guid("85CE813A-0B63-4266-BDB4-21D53C1D294D"),
                                                                        new Guid("98382BA7-0DAA-41A2-8424-2CDA73E038ED"),
                                                                        new Guid("45360D7A-E339-417C-8188-EE75AA1C42B0"),
                                                                        new Guid("27160292-AF4A-4FE6-A93C-45B69C11A4C9"),
                                                                        new Guid("2B1DC2E5-3E75-4026-B8B4-D68789D36326"),
                                                                        new Guid("F7C4C7D2-27F2-4278-8F1E-BDAE3F2E505E"),
                                                                        new Guid("026E71F7-C0ED-4C4E-9A78-AE32D33ADDD1"),
                                                                        new Guid("BF512E33-CB61-416D-B4CA-5C68891ACF11"),
                                                                        new Guid("31A476C4-42B8-4C0A-941D-85C1B9926324"),
                                                                        new Guid("F900A6F5-4EC2-4449-A128-BE226F5D1F4B"),
                                                                        new Guid("7D3C73AC-DD62-48C9-A56C-0F0F2F49439D"),
                                                                        new Guid("72364CFC-BC56-4117-BF07-6CBEA6E715FB"),
                                                                        new Guid("0D6C6813-874A-4FB9-A3C4-1D85E5CADB15"),
                                                                        new Guid("B33D7E69-F471-49A0-AA8D-323D8D2998A2"),
                                                                        new Guid("BD7CD643-DA93-42F8-BBEB-A7C655DDCD12"),
                                                                        new Guid("5E901243-22BE-48D0-A055-B8C5B16EDDB1"),
                                                                        new Guid("989E5D9A-3241-4945-BD10-41A35AA77CB0"),
                                                                        new Guid("9E0DBB4A-2C74-4281-B715-10E706EA1DEF"),
                                                                        new Guid("FBDE0948-9362-4B4C-9FB3-BB568EA5C9DC"),
                                                                        new Guid("990CA809-2E52-4A14-B433-8CD07BB2514C"),
                                                                        new Guid("883297F1-4F09-4F94-AFF3-9EEE44789DD0"),
                                                                        new Guid("C870A38F-62BC-4F29-974E-1B83C9A37996"),
                                                                        new Guid("224E3CB5-4715-4BB6-812A-385270EC5854"),
                                                                        new Guid("3AF1C46B-12DE-46C9-AA2B-1153A3C360FF"),
                                                                        new Guid("18FC49EB-286B-474C-8AA4-722273A5637A"),
                                                                        new Guid("34C2414D-2F3C-4AB9-AB2A-9013668D6718"),
                                                                        new Guid("83F5035E-1D80-4717-BD4B-46AF65B7FD3C"),
                                                                        new Guid("C2019081-E8E5-4B78-B6EB-06B5D2ED8131"),
                                                                        new Guid("A801C43E-5310-403E-9800-2DBC6D2FE4B1"),
                                                                        new Guid("A529D868-4D19-41A1-B457-9BCF32FA54F4"),
                                                                        new Guid("EDB27A16-84B1-464C-AE89-DACD6C2157C5"),
                                                                        new Guid("F07827D8-59C7-478C-8A97-E2C4D9995B03"),
                                                                        new Guid("561919A3-1530-4439-B00C-82A9776F4E65"),
                                                                        new Guid("AFBB1F35-2FED-4622-B191-0C9A72E282B0"),
                                                                        new Guid("276F03A8-7E57-4E77-B3F0-D775CDE87758"),
                                                                        new Guid("57F39FA6-76CD-4609-B6C1-4ECE2AFE345A"),
                                                                        new Guid("4687F350-CAA4-4DBB-89E0-D251CED83252"),
                                                                        new Guid("37E0D168-667F-4E59-86AB-D2DA47843A4E"),
                                                                        new Guid("408F6E44-1C18-4FEC-803D-02F72749C398"),
                                                                        new Guid("16A12649-72A1-41D0-8902-6AD70B0DBEB1"),
                                                                        new Guid("F02E5BE7-C386-4743-AE39-F92B95F46FA5"),
                                                                        new Guid("FB0123C0-9E85-49B3-ACDA-8F46347A2299"),
                                                                        new Guid("4DE7CEC6-9BBF-4978-AFA9-43A9F7266C0F"),
                                                                        new Guid("549587F4-9C4A-4DDD-8EE3-C4F97ABB8BFE"),
                                                                        new Guid("34344CE1-CA9E-466A-B280-6A56784FE009"),
                                                                        new Guid("4805C595-2260-4CC6-8025-EFF4AE61F285"),
                                                                        new Guid("7B072B9B-D3B4-4FD8-BB9A-157A0B12B1FB"),
                                                                        new Guid("67495CEC-6272-42BA-8AE3-6D5C7F206A84"),
                                                                        new Guid("4A088AE0-AEFC-4666-B68D-231892C6E9BD"),
                                                                        new Guid("5554C0E6-E812-4FF6-84D5-9610463BE084"),
                                                                        new Guid("B266610B-0EAD-49BD-A4AC-ADE30EB2D818"),
                                                                        new Guid("32BF4CFD-93FF-404A-8436-60442195EA8B"),
                                                                        new Guid("C0E52B2E-7941-415F-8967-F51FBDBEFFF0"),
                                                                        new Guid("DB8E4430-1F4B-4F52-A2DC-4408A80D2B30"),
                                                                        new Guid("66FB8EC9-E0D1-449D-A962-0A8C055E9D7F"),
                                                                        new Guid("4B83B556-9341-44B6-912E-92335396BD97"),
                                                                        new Guid("BF41AE0F-37EC-4243-AF25-1BD99A348B6A"),
                                                                        new Guid("4323436B-BD47-4D21-9BB6-0B1DD54E6241"),
                                                                        new Guid("40DFEDE1-B5E7-4626-817B-4D2D9052EB96"),
                                                                        new Guid("FBF3FC95-722D-4B2A-A84F-2B18204BAD35"),
                                                                        new Guid("68E04F0D-33A6-4273-8741-95416C540A63"),
                                                                        new Guid("9C7677B7-8D0D-4A27-8E9B-39B5914D5569"),
                                                                        new Guid("060F37AD-3504-4F6A-AB56-817E91E90099"),
                                                                        new Guid("2C8C6D7F-2CDB-4957-8FC1-D72943765657"),
                                                                        new Guid("F912B3E5-5F5F-44B2-8BBD-AFD066B35DEF"),
                                                                        new Guid("01036D0A-AC03-4C9F-B7C9-59FADAC98C21"),
                                                                        new Guid("50D876CE-1727-4943-808D-01874379BAEE"),
                                                                        new Guid("DB047DF0-EC39-4F6C-A299-B841F2C70B4B"),
                                                                        new Guid("BD300021-BBF0-4AB7-B9A8-716AE4B22456"),
                                                                        new Guid("C488CFA6-841E-4CDB-BF6B-914254C4185F"),
                                                                        new Guid("2C430185-C605-4E9F-A224-31A8FCA1F2C7"),
                                                                        new Guid("16DBF675-7B1B-4205-980F-5238AADC93B8"),
                                                                        new Guid("F174A0ED-AE79-45E1-91CA-34FC2E36433F"),
                                                                        new Guid("AC177093-538D-44FA-A448-07B18A433FD5"),
                                                                        new Guid("730B9EAE-B469-4BEF-BF4E-7514C02A7619"),
                                                                        new Guid("4617DCAE-83C1-4E53-BDBB-038CD4D6711C"),
                                                                        new Guid("BC2063DD-3C6C-4BA9-93A9-4E250BA32988"),
                                                                        new Guid("5F80608B-C9FA-4D19-87C9-917EB021E27D"),
                                                                        new Guid("3CB725B0-A59C-4A45-8AC2-06A0CF7A1896"),
                                                                        new Guid("47D57B55-DCCF-4748-86A6-4985116E64A2"),
                                                                        new Guid("B6983D69-B1CB-4D4B-8FAF-D37678D3BA82"),
                                                                        new Guid("2CC6DF77-C353-4FAC-84E3-952901126DE5"),
                                                                        new Guid("FDF73747-2CE0-4A23-BD58-E0A480BE6AD6"),
                                                                        new Guid("B6381F7F-A695-4509-BBE8-4EE52ABC5DD4"),
                                                                        new Guid("DDD33598-E12C-44A9-AC96-DDC03E0176B1"),
                                                                        new Guid("910B77E7-9B11-4F1C-8E5C-E81E4211D4C3"),
                                                                        new Guid("F3B1E5D2-744A-450B-B26A-86CA5A6D9C31"),
                                                                        new Guid("3A1DF75A-1A3C-4C49-AEF0-A642E25164A6"),
                                                                        new Guid("51B82E80-47B8-4ACC-BE82-53E6CF2F480F"),
                                                                        new Guid("78B6AD34-4CB3-457C-B1B5-898395715079"),
                                                                        new Guid("CD8FB13F-A175-4ADD-8DD3-78FBEAFBDECE"),
                                                                        new Guid("CFAC3428-16D0-488F-AB2A-4619C92DFAA9"),
                                                                        new Guid("320A8AC7-B4BF-4F0E-8A27-4F3438B268A3"),
                                                                        new Guid("A40CD73E-D121-4799-80A5-F059E18306C1"),
                                                                       
                                                                        new Guid("417687A9-E55F-4906-9BE1-7159BDEFE764"),
                                                                        new Guid("EB787075-92FC-40FD-8D11-66AE48BE1CFC"),
                                                                        new Guid("A94B4B19-4FF0-4DFB-9B88-99A30F2712F7"),
                                                                        new Guid("74F52C20-0C5E-4626-A9A0-9992D7518AC0"),
                                                                        new Guid("FB2AC232-2FE3-41CA-B643-348340CC6877"),
                                                                        new Guid("77F052E0-7439-45E2-BD5C-207B2764DD11"),
                                                                        new Guid("6440F009-3167-4536-BE9E-D1B0FDAB83A5"),
                                                                        new Guid("83A83E5B-A1BB-4B04-A861-F2E70BCAC5BE"),
                                                                        new Guid("F809A4FC-B503-472C-B7A8-2690116BC527"),
                                                                        new Guid("583848EF-5F5E-4FD7-85E9-F1E00073DB2E"),
                                                                        new Guid("41CA5C99-D731-4EB0-B7B7-F454E0905CBC"),
                                                                        new Guid("D7A422CD-7D58-48D5-9595-03B1C68E6E39"),
                                                                        new Guid("50D15782-9178-46CD-AA8D-1DF0EE8A35FB"),
                                                                        new Guid("3F29FEF6-8C89-4C06-9955-2CA3856992A5"),
                                                                        new Guid("C1D67B3A-E1C7-4C68-ADD6-0E3089BB4329"),
                                                                        new Guid("F5FB3DC2-9A3A-412D-95D5-C7792092420F"),
                                                                        new Guid("D6B4FC20-9CBE-43F9-B08A-16AF5FAB3928"),
                                                                        new Guid("9A61C6FE-32EB-4EC1-8E1C-8650500001CB"),
                                                                        new Guid("09D9190F-73CF-4ACA-A8E2-B90FA47F5181"),
                                                                        new Guid("67C45505-4BA0-4014-8B64-132FB6C2B913"),
                                                                        new Guid("3ABAA3B3-47EF-4ADE-82C2-A0A590F33CAE"),
                                                                        new Guid("714BBE4A-8890-4E9D-8317-1183B23D2C5B"),
                                                                        new Guid("3076D4A4-28ED-4FF0-A6CD-4E1CC0B332AE"),
                                                                        new Guid("7455AAC4-8987-4929-9928-DB1B2268401D"),
                                                                        new Guid("AF25800B-E87A-4570-B695-65C0DD42842B"),
                                                                        new Guid("546A463E-D8D9-4294-B252-8E2713FB68A2"),
                                                                        new Guid("8A693D8B-ED10-4FE4-9423-91B1C5203555"),
                                                                        new Guid("54655C44-9F34-4558-9585-F5813407D489"),
                                                                        new Guid("A140BAE4-CFC1-4659-96AB-6F93491D0900"),
                                                                        new Guid("F54FDB96-11D4-4E7C-97DC-1622985F076F"),
                                                                        new Guid("0139FB94-66C2-4655-BA4B-48EE5B3323D8"),
                                                                        new Guid("6D3E9906-CEA4-41A9-9AF0-787DD81E268C"),
                                                                        new Guid("FD27498A-2251-491F-B75B-24582F94C934"),
                                                                        new Guid("BD8B85C6-C61E-4990-8E70-9B18F71730E7"),
                                                                        new Guid("EE322726-D669-4D06-A7A1-D857A81C6293"),
                                                                        new Guid("36F48DA1-EEB3-4245-B5B4-5F32B50CAE24"),
                                                                        new Guid("A79EB051-D043-44A5-9235-2152584DFE5E"),
                                                                        new Guid("FADC65CB-6D50-4B07-A0D6-134B61619721"),
                                                                        new Guid("E2F75E59-100B-41D5-ABF9-FD1A9643F453"),
                                                                        new Guid("6C4BF1A9-327A-48E4-AF72-00DF39FB2956"),
                                                                        new Guid("5D412B41-6A50-49D7-AC60-A88D0ADE073C"),
                                                                        new Guid("59E9EFD4-4418-4BC8-B5BD-9DD79CAFC5A5"),
                                                                        new Guid("835AD43E-B846-4A8F-8B52-21C56B996D6D"),
                                                                        new Guid("E5F925D1-7521-4196-9B26-3107305BB33C"),
                                                                        new Guid("424AD00D-072B-4485-A707-01D0ACD379EA"),
                                                                        new Guid("626FF47C-185C-4AEB-A326-340E955D119E"),
                                                                        new Guid("3952A445-F082-4193-9845-F692B2ED8563"),
                                                                        new Guid("24176E47-F342-4ED4-9D56-94EC31D05E0D"),
                                                                        new Guid("3F6B6560-CCC5-4851-A3E6-1ECAD32986AE"),
                                                                        new Guid("A1D0BC2F-9E01-4A08-BB40-1729C46BA549"),
                                                                        new Guid("1CDB323D-02E8-4D06-B1EF-5F3D2F8CED5A"),
                                                                        new Guid("4643C898-F392-4DF5-95E5-20959292EAB1"),
                                                                        new Guid("81A8BBDB-CF4C-444C-A069-030DA3DEB489"),
                                                                        new Guid("19A5F045-D02F-412E-95EC-075B3AD5AEFF"),
                                                                        new Guid("E6B8E294-6A17-49CA-9D93-23E37837E571"),
                                                                        new Guid("2906084E-41FF-4CD2-BCC1-5B26813BD905"),
                                                                        new Guid("31655245-0202-48E5-9D3E-108BF28264E5"),
                                                                        new Guid("6F2FBB78-39AF-4365-990D-B529F5833D8A"),
                                                                        new Guid("B1A17FAB-64B5-4901-AE93-FF21DE4F7801"),
                                                                        new Guid("1841DF5F-162D-445E-8A78-18FF1D8CCC1C"),
                                                                        new Guid("02A9A8A8-9D86-4A57-816B-D5621654A1B9"),
                                                                        new Guid("855BE657-0481-4953-89E4-7A330251DA80"),
                                                                        new Guid("135E533C-E461-4A6E-BF4D-08B60E9E5D37"),
                                                                        new Guid("FB5337AE-2B40-45FD-A77E-23B7B8EC33DB"),
                                                                        new Guid("7816B301-EF4B-406D-BBDB-672E391D76FE"),
                                                                        new Guid("39D197A3-438C-4348-AAA8-BFB224E24FC4"),
                                                                        new Guid("2A9E850E-939F-47CB-BD7C-83A577ACC95B"),
                                                                        new Guid("8A242895-A975-477B-A043-96657006C29F"),
                                                                        new Guid("20F48298-B9BE-441C-A911-B5F70DD5F24C"),
                                                                        new Guid("805762CD-95CA-4311-A2B5-0435DB7AF566"),
                                                                        new Guid("A0C9448C-7FD0-4514-BA74-28AAF0275976"),
                                                                        new Guid("A2F7EF42-ED67-4D9D-A44D-79B378AACE92"),
                                                                        new Guid("B904452A-BD00-4698-A4DC-978D7743BE1B"),
                                                                        new Guid("55BC0552-98BB-4F0B-8F6E-14A8E67E35A9"),
                                                                        new Guid("6DFF23D2-5E43-434E-ACD2-CADACEF3DF80"),
                                                                        new Guid("3D9BDBB3-2391-48D7-B37B-E78B7CC98F71"),
                                                                        new Guid("ACE6ED76-F01A-445D-A007-529EB09F8989"),
                                                                        new Guid("9EC85A07-6CB5-4618-8ADA-B09FEA880C92"),
                                                                        new Guid("990394EF-4AEF-4C49-A7AC-09762DAF4B8D"), 
                                                                        new Guid("3DAAF274-7A5D-490A-863A-0A1265AC6A6C"), 
                                                                        new Guid("7D3EEAB5-C186-4BB9-BCE2-94EF4F1A9570"), 
                                                                        new Guid("CC802062-9B62-4993-AE4C-37339E9B3154"), 
                                                                        new Guid("A75FEB2B-1A5E-4013-B181-99EAAF335FE1"), 
                                                                        new Guid("87FFA742-D832-4B22-9998-1DE26B7F0E51"), 
                                                                        new Guid("7577D23B-0140-4DFF-B6A3-18B6868E1FAF"), 
                                                                        new Guid("38F8AFF8-3692-4437-987D-456A95EDAA54"),
                                                                        new Guid("24909DD8-573A-4AF8-9E28-5AE001207B87"),
                                                                        new Guid("DAD4876D-F6AE-451D-8B81-0469E4377411"),
                                                                        new Guid("7F2E9959-D347-44D1-88ED-2E90F3550EC1"),
                                                                        new Guid("5FBA4CEF-7F7D-43AD-84F3-754EB7EFD8FC"),
                                                                        new Guid("5D5D1F61-34CC-4974-988D-E783487B7680"), 
                                                                        new Guid("6DD405E3-90A3-4D44-8999-0FA788403669"),
                                                                        new Guid("697C475E-562F-4D0A-84A1-B5F0BBFA90F3"),
                                                                        new Guid("DC723D48-63D6-45D7-9C4C-CBF1454F3948"),
                                                                        new Guid("09880044-4A14-4219-B8E0-56E7C814303B"),
                                                                        new Guid("FA02668E-9EFF-4057-AEBC-0C5B5EA8EC2D"),
                                                                        new Guid("41AD24A9-8B81-411F-94D9-178EABB206A7"),
                                                                        new Guid("65D20F9D-13EB-4E81-A363-09346FAE81D6"),
                                                                        new Guid("8FEFA910-F0F4-48A2-AAC5-24863C5C04E2"),
                                                                        new Guid("8EE455AA-329B-42B8-8148-0FE0B77B5C29"),
                                                                        new Guid("7D1E4375-2F09-47A0-8E2D-3EE1222E4171"),
                                                                        new Guid("02D2A640-986E-4295-A0E8-047A9F0DF994"),
                                                                        new Guid("9A79D95D-C52B-43E1-B926-195EAFCD6955"),
                                                                        new Guid("18D53368-A620-42F9-A245-54D41AB2FFE8"),
                                                                        new Guid("14C5E9F3-70FF-4889-A0AD-32D566FE75F4"),
                                                                        new Guid("27C463F8-6F6E-4891-B005-F5DE55D3C26B"),
                                                                        new Guid("6141D0CF-4543-4122-B1B4-AFB0BE5AD49F"),
                                                                        new Guid("1210E0C3-1A0F-4899-BC3F-74179AE9F7A1"),
                                                                        new Guid("0E2A7C96-27E7-4A14-AA93-E3BB99175018"),
                                                                        new Guid("51E696F6-7DC0-4EF1-ABDA-033D28773D0C"),
                                                                        new Guid("FF42A102-1AA5-4A83-BAF4-35B1BE4E3DE8"),
                                                                        new Guid("BFA11A05-68A8-4877-B577-53A9626421EF"),
                                                                        new Guid("71AF08B3-1EE3-4661-84DA-2EE995DBBC68"),
                                                                        new Guid("854A849B-4BCD-4507-8DDE-AADC3CF18C5E"),
                                                                        new Guid("7C47B6C5-02B5-43E1-B2B7-27D7DBD4F807"),
                                                                        new Guid("E4FDE9E6-EDF8-4BAC-A9A9-5D675229FE57"),
                                                                        new Guid("F0394009-B88B-46F2-8ABC-5AF54C5BFAE5"),
                                                                        new Guid("B235139B-8D59-48FA-8250-BC08AC917FAB"),
                                                                        new Guid("2B88F81F-602E-4B8E-8947-DFFF5E7F64EC"),
                                                                        new Guid("CC4802BC-ED60-4BE5-A5ED-A69D6C01D9D7"),
                                                                        new Guid("9CC4FB47-7254-41D0-8B24-DDCA8BEA2E98"), 
                                                                        new Guid("88988870-C77B-4E45-8007-EA73BD415E14"),
                                                                        new Guid("872319DB-4F7E-41F3-A1E5-24EA5E7FCAA0"),
                                                                        new Guid("4C7572FB-43B5-499D-8075-7E33754E7CB1"),
                                                                        new Guid("A67EF009-E4FF-435C-8645-F25D5E9AD9D4"),
                                                                        new Guid("FA6C196A-9B90-49C0-A401-142EFC27B25B"),
                                                                        new Guid("FD8B3BA3-1464-4D04-AD3A-35F5554B6A3B"),
                                                                        new Guid("65D24128-98C1-4BC3-A2A9-3C3A0F630D8F"),
                                                                        new Guid("679ED3F2-0DBC-411E-BB12-536B64055F00"),
                                                                        new Guid("3B082D33-F8EA-4745-B8D3-0C215FA05BB5"),
                                                                        new Guid("572B1586-5431-459B-B479-62E88377C2BE"),  
                                                                        new Guid("3730475F-3B84-4813-BB50-109DE80E71D5"), 
                                                                        new Guid("C1BEC201-240E-4E24-8557-8EAF3475F56A"), 
                                                                        new Guid("7CA19638-9221-4301-BB38-9F561144522D"), 
                                                                        new Guid("05C975B9-3166-42FD-81CE-8A3D0501D9E8"),  
                                                                        new Guid("1C74A707-0E0E-4942-BECA-3DD35BE1DF44"),
                                                                        new Guid("EA803CA2-57F0-40A0-8182-37F08A3E4B35"), 
                                                                        new Guid("CF9FF2FA-567A-4DC7-8B2D-ECBAB9BC7DF4"),
                                                                        new Guid("1205E17F-140F-466D-BE21-DA72611A919F"),
                                                                        new Guid("B942CF54-5432-4234-9CAA-D3C73F2B55A9"), 
                                                                        new Guid("C961E054-AF50-4063-8936-6CCB0AC355D9"), 
                                                                        new Guid("65340B27-C30F-459C-8394-48A8F7EBB675"), 
                                                                        new Guid("8D3BA3AB-79E3-4523-9BA7-63E4D68FD906"),
                                                                        new Guid("C40CC7E0-2928-48B8-9B68-CC85CA4C87E0"),
                                                                        new Guid("A1E989C1-1110-4E8E-89C0-03C988AAC083"), 
                                                                        new Guid("20415519-9F7F-4193-8940-E055BB86B631"),   
                                                                        new Guid("E9EA8FE9-9AAA-4BF5-9E35-AA6E2D355C35"),
                                                                        new Guid("BF55EF35-2367-4B10-9F34-FA19BE3914B2"), 
                                                                        new Guid("549EE847-030F-45D5-B21C-5EB87E99C632"),
                                                                        new Guid("9452440E-6489-4A6F-BBA3-204BE0DC19AC"),
                                                                        new Guid("27B610F9-DDA2-437F-A857-87521307052A"), 
                                                                        new Guid("EDB8A329-BACC-41CC-8A97-56E260097EB7"),
                                                                        new Guid("10E75057-A366-4C17-9772-1C738911A7B3"),
                                                                        new Guid("B5109BFD-0B54-4067-93E3-4EF1175449E1"), 
                                                                        new Guid("7D15A841-0EFF-479F-9026-3C5AF0D5441D"),  
                                                                        new Guid("03266DCE-FBCB-4666-A22A-1079D055875A"), 
                                                                        new Guid("7F5F9D3B-2935-49E5-A4F9-AAFE7E4E89BC"), 
                                                                        new Guid("CB609C89-49F5-4600-AE80-E9779F39F3ED"), 
                                                                        new Guid("0ED43114-70F1-4F70-9E87-03558CC03980"), 
                                                                        new Guid("FB084A21-2074-4B21-B168-3F92ABF36596"), 
                                                                        new Guid("9C60CC82-B38C-4150-8CAE-032D5E0AC3E5"),
                                                                        new Guid("5204947C-1426-4314-AFEC-0EBE6A826798"),
                                                                        new Guid("349ED40A-2B66-4BC1-A000-A56F04BB68EF"),
                                                                        new Guid("10E47715-3EDC-4687-97BD-2099CC53AA39"),
                                                                        new Guid("CF7D0444-1004-4C48-BCBD-5492BEAD28EF"), 
                                                                        new Guid("DBDD9485-80F7-4269-A99D-26AE1F6E42DE"), 
                                                                        new Guid("BE15A744-DC1F-49F2-B31D-CD3F09D93B1C"), 
                                                                        new Guid("85350C6E-23C7-4616-B752-080213F5A90E"), 
                                                                        new Guid("DC67C0CF-960F-4793-8A8A-04A60C1FA010"), 
                                                                        new Guid("60244EA0-1CA6-4D59-9CB7-CD46AC1CE0BA"), 
                                                                        new Guid("F81E9DAC-D767-4C79-A6E1-BBDAA629FA96"), 
                                                                        new Guid("8AEC7003-169B-46F3-BBFB-0A498BCE2D17"), 
                                                                        new Guid("B4EA349A-E1A7-4744-8E62-43AE8816EC14"),  
                                                                        new Guid("0BD83AEB-72F6-43BC-8426-A6188E2BBF1E"), 
                                                                        new Guid("A057AEA9-9D05-4975-A894-4DA242F19E35"), 
                                                                        new Guid("11877118-743A-4C68-88AF-4C760A3FB726"), 

            };

            }
            else
            {
                // Ten fixed ids, one for each of the ten entities set by EntitiesCount above. The
                // list replaces the long first-synchro list and is consumed by the same three
                // helper calls.
                phytoDataGenerationParameters.PhytoIds = new List<Guid> { new Guid("6B28FF1E-20AE-46FB-94D3-0A8D15269A5C"),
                                                                        new Guid("B1C4C70A-81B4-475A-B8A3-FAA2039012D7"),
                                                                        new Guid("B598A8A3-C547-4E71-B125-84A82B71B639"),
                                                                        new Guid("12F0AA71-FAF8-473B-8F4B-75CB1172FD50"),
                                                                        new Guid("BD20BA8D-001D-4593-917D-72BF9E996DA4"),
                                                                        new Guid("5EEC98D7-FE7F-4448-8AFB-3CDB7BB3785E"),
                                                                        new Guid("20C09DA2-CD07-4095-B988-BFD6FDCD54E7"),
                                                                        new Guid("08AD98D4-E520-4BEC-ACCA-D6D6F619EF76"),
                                                                        new Guid("18E9314C-4DF6-4F2F-A210-702F4661D607"),
                                                                        new Guid("849DD818-E833-427A-9BA2-745C5172F6B4")
            };

            }
            // DeleteEntities runs first, then UpdateEntities, then AddEntities, each given the
            // same parameters object. Moving, dropping or repeating one of these calls changes
            // what the next one finds in the data it works on.
            phytoDataGenerationHelper.DeleteEntities(phytoDataGenerationParameters);
            // Runs after the delete and before the add, with the same ids and settings as both of
            // them.
            phytoDataGenerationHelper.UpdateEntities(phytoDataGenerationParameters);
            // Last of the three steps. It is also the only helper call the local side makes, so
            // here it follows a delete and an update of the same parameters, while the local side
            // adds without either.
            phytoDataGenerationHelper.AddEntities(phytoDataGenerationParameters);
        }

        /// <summary>
        /// Override of the base-class hook for the local data set. Unlike the central side, it sets
        /// PhytoNames as well as PhytoIds and calls only AddEntities, so nothing is deleted or
        /// updated locally before the add.
        /// </summary>
        protected override void PrepareLocalData(BusinessResult businessResult)
        {
            // A separate helper instance from the central side, so each side starts from a new
            // helper.
            PhytoDataGenerationHelper phytoDataGenerationHelper = new PhytoDataGenerationHelper();
            // A separate parameters object as well, so the names and ids set below never leak into
            // the central preparation, and the central ids never reach this side.
            PhytoDataGenerationParameters phytoDataGenerationParameters = new PhytoDataGenerationParameters();
            // The same test instance goes to the helper as on the central side.
            phytoDataGenerationParameters.UnitTestBase = this;

            // The same value as the central side, so both data sets start from the same filter
            // setting.
            phytoDataGenerationParameters.IsDefaultFilterSettingsInitializing = true;

            // Ten matches both the ten names and the ten ids below. Keep the count and both lists
            // the same length when changing any one of them.
            phytoDataGenerationParameters.EntitiesCount = 10;
            // Same as the central side.
            phytoDataGenerationParameters.AreEntitiesLoading = true;
            // Same as the central side.
            phytoDataGenerationParameters.IsThinkTimeApplying = false;

            // Ten names in a fixed order. Only this side sets PhytoNames, so the central side
            // leaves the property at whatever PhytoDataGenerationParameters holds by default.
            phytoDataGenerationParameters.PhytoNames = new List<string> { "Glykan", "Limoxyl", "Agrotech-Asulame 400", "Lumakidin Plus", "Callio M 400", "Limagri Gr", "Neu 1165 M", "Proplant", "Ixos", "Tresor" };

            // Ten fixed ids, the same count as the names above. The value
            // BC2063DD-3C6C-4BA9-93A9-4E250BA32988 also appears in the central first-synchro list,
            // so the two sides hand the helper one identical Guid.
            phytoDataGenerationParameters.PhytoIds = new List<Guid> { new Guid("EA646054-322B-4D94-BCD5-AA184EC2B5C3"),
                                                                      new Guid("861BD6E9-519A-4765-ADE3-28AA819A2B38"),
                                                                      new Guid("6B1163DB-59CC-404D-9740-8700A2C55E10"),
                                                                      new Guid("E139DDDB-F9CC-4A1F-9EF6-761B3C77231D"),
                                                                      new Guid("2CA2070E-EF4F-46D4-9093-F2C1BF857280"),
                                                                      new Guid("1CBBA708-AFB8-4579-A5FE-6EB2D08CCE63"),
                                                                      new Guid("5266435A-55BE-4DA9-BB82-2F5E014B4972"),
                                                                      new Guid("3E46F79F-8C57-434C-B871-D0D5C71FC51B"),
                                                                      new Guid("BC2063DD-3C6C-4BA9-93A9-4E250BA32988"),
                                                                      new Guid("94D2EF88-5BDC-404C-892A-735F18FECEC6"),
                                                                      };

            // The only helper call on the local side. It gets names and ids together in one
            // parameters object, where the central side gets ids alone.
            phytoDataGenerationHelper.AddEntities(phytoDataGenerationParameters);
        }

        #region Initialisation du test


        /// <summary>
        /// Runs the synchronization itself and prepares no data. It relies on whatever data already
        /// exists when LaunchSynchro runs.
        /// </summary>
        [TestMethod]
        public void LaunchSyncPhytoTest()
        {
            // A new BusinessResult for this run only. It is passed to LaunchSynchro and not read
            // again here, so this method asserts nothing about it.
            BusinessResult businessResult = new BusinessResult();
            // A single fixed machine id in a one-element list. Adding ids to this list passes more
            // machines to the same LaunchSynchro call.
            List<Guid> machineIds = new List<Guid> { new Guid("DF7D7285-1DB2-42A0-BE1D-F6D20C011729") };
            // Inherited from SyncUnitTestPVBase, with the machine list and result object built
            // just above.
            LaunchSynchro(machineIds, businessResult);
        }
        #endregion
        #region Tests  

        /// <summary>
        /// Builds the data only, through the inherited PrepareData, and is kept separate from
        /// LaunchSyncPhytoTest so the two can be run on their own.
        /// </summary>
        [TestMethod]
        public void PrepareSyncPhytoData()
        {
            // A new result object, passed on to PrepareData. This method does not inspect it
            // afterward.
            BusinessResult businessResult = new BusinessResult();
            // Inherited entry point for data preparation. The PrepareCentralData and
            // PrepareLocalData overrides above are the hooks this class gives the base class for
            // it.
            PrepareData(businessResult);
        }

        #endregion
    }
}
