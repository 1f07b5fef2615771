/*
 * Fills a central and a local data set with seed entities picked by fixed id lists, then hands
 * control to inherited routines from SyncUnitTestPVBase. Each prepare override builds a new
 * SeedDataGenerationParameters with the same four flags and fills its SeedIds list according to
 * the private _initFirstSynchro field. It then copies the list length into EntitiesCount and
 * passes the whole object to SeedDataGenerationHelper.AddEntities. With the field true, as it
 * starts, the central side gets 351 ids and the local side none; with it false, each side gets 36
 * ids and the two sets share no id. The two test methods only create a BusinessResult and call the
 * inherited PrepareData or LaunchSynchro; this class never calls its prepare overrides itself.
 */
using Lanlavik.PV.Core.Contracts;
using Lanlavik.PV.Common.Contracts;
using Lanlavik.PV.Common.Entities;
using Lanlavik.PV.Common.TestUtils;
using Lanlavik.PV.Core.UITestUtils;
using Microsoft.VisualStudio.TestTools.UnitTesting;
using System;
using System.Collections.Generic;

namespace Lanlavik.PV.Core.Supply.Seed
{

	/// <summary>
	/// MSTest finds the fixture through the TestClass attribute and creates a new instance for each
	/// test method it runs, so the field initializer and the constructor run again before every
	/// test. This means _initFirstSynchro starts at true for each test.
	/// </summary>
	[TestClass]
	public class SyncSeedTest : Lanlavik.PV.Core.Synchro.SyncUnitTestPVBase
	{
		/// <summary>
		/// Chooses which pair of id lists the two prepare overrides use, and both of them read it.
		/// True gives PrepareCentralData its 351-id list and leaves PrepareLocalData empty; false
		/// gives each override a 36-id list. Flipping it switches central and local together, which
		/// keeps each mode's pair of lists consistent.
		/// </summary>
		private bool _initFirstSynchro = true;

		/// <summary>
		/// Runs once per test method run, because MSTest builds a fresh instance each time.
		/// </summary>
		public SyncSeedTest()
		{
			// UseTraceMode is set through the type name, so it is static state shared by the whole
			// test process. It stays true after this test finishes unless something else resets
			// it, and other tests in the same run can see the change.
			LoadTestHelper.UseTraceMode = true;
		}

		/// <summary>
		/// Builds the seed parameters for the central side and adds those entities through the
		/// helper. It chooses between two fixed id lists by _initFirstSynchro, sets EntitiesCount
		/// from the chosen list's length, and makes a single AddEntities call.
		/// </summary>
		protected override void PrepareCentralData(Lanlavik.Data.BusinessResult businessResult)
		{
			// A new helper and parameter object are made on every call, so no ids or settings
			// carry over from PrepareLocalData or from an earlier call.
			SeedDataGenerationHelper seedDataGenerationHelper = new SeedDataGenerationHelper();
			SeedDataGenerationParameters seedDataGenerationParameters = new SeedDataGenerationParameters();
			// Hands the running fixture to the helper inside the parameter object, alongside the
			// ids. This is the only link between the helper and this test instance.
			seedDataGenerationParameters.UnitTestBase = this;
			// These flag values match the ones set in PrepareLocalData, so the two sides differ
			// only in their id lists. If one side's flags change, check whether the other side
			// should change too; otherwise central and local are seeded under different settings.
			seedDataGenerationParameters.IsDefaultFilterSettingsInitializing = true;
			seedDataGenerationParameters.AreEntitiesLoading = true;
			seedDataGenerationParameters.IsThinkTimeApplying = false;
			// The list starts empty and only the branch below fills it. Every entry is a fixed
			// literal, so each run with the same flag value asks for exactly the same entities.
			seedDataGenerationParameters.SeedIds = new List<Guid>();

			// True takes the 351-id list, false the 36-id list in the else branch. Several ids
			// here also appear in PrepareLocalData's list, for example the ones starting 475E1ED7,
			// 8D9D2962 and CC452ADB. That list is filled only when this flag is false, so those
			// ids never go to both sides in the same run.
			if (_initFirstSynchro)
			{
				// Each literal is parsed by the Guid string constructor when this line runs. A
				// malformed literal throws FormatException, which stops the preparation before
				// AddEntities is reached and leaves the central side unseeded.
				seedDataGenerationParameters.SeedIds.Add(new Guid("31854C86-CD74-4CF1-A312-00023C8B853E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("475E1ED7-98A5-402B-8C2B-0008357CEE1F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1E609B49-6ADC-4C70-9913-000A87D2BCF6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("AEA4E0CF-7023-47ED-B79B-0014683C0489"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("65E1EABF-B449-4CE3-9C59-001C648DD717"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("BD8799AF-B94A-4470-A54C-001F008E9825"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4E90A6B1-43D8-4986-B048-002C0DAFFBF7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("372EDFB1-A4F5-48B2-AD03-0039C6C58D19"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2B2D322E-262D-47E0-A025-003B91E428A6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B3794EE6-17C1-43D3-94FC-003BC4779848"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("942B00CC-4E3A-44CF-A0CF-0047078AE237"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A6C19F8E-6FA8-41C8-B0AE-004A79443FB1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("951F87EB-DA88-4D83-8E0C-004A7B3563DB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4B9C5FB7-B5B4-4B6C-9D2C-004F891319E5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("69566D9A-A39E-4587-A362-0051E185EA19"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D63A6252-7B85-4BCC-ACBB-0061DE854B81"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("082E4A98-89D5-4CBA-90C4-006223B2FF3A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B6153D2E-D8DC-468B-9BC8-006399E4AB9F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("06C9D83B-99ED-41A7-8AAA-0068E8F387E7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("779D17FB-CB0C-40E1-9106-007591E30ED7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8B4707EC-E832-435A-8500-00766BC4650C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3486E71B-A568-408E-A35E-007C12C380EA"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C1F04636-79AC-4252-8892-007CA2E6061F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("20F9BB78-BC07-4E5E-B3F8-00848E91A7D7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E68A24DC-CB4B-436D-83AA-0086E60E1450"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("882BDC7C-D404-41E8-8FD7-008A41A4A0D7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("82EDF8F2-69CF-47C7-A3A6-00940E99B1AD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("650455B0-F7F9-4E46-A254-009446055E11"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4738FE34-0134-4F14-807F-00A9A3CEA2D3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("53B59F54-C63F-417C-966F-00AA4941B355"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B6AA2C3E-8AF6-416F-828D-00B0CBCB3D29"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1FE6E015-AF57-43C4-B4F1-00B8D6096D22"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("440CDA5A-6BF1-4E6F-972F-00B94AEAF005"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("40388A2F-88A6-4A4A-8E37-00C5C6320E0B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3E51D1DB-11C4-4A6A-8A3D-00C9265B2CF2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("78A1AB88-98B1-4B10-80E5-00CB0A8D33C3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("78C31554-3725-4B45-A3EC-00CB9694F5E1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7BC90BF3-ABBA-4A28-94E2-00CE47A0E5BE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("35E1521D-9AC8-4783-8C7C-00D2F084A0C1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("ACBCCA36-2594-4530-B30B-00DED476E6D5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("CEEDE584-412D-4470-974D-00E215962BCD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7F3257B5-44BA-46AE-8C00-00E961C9723A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("263369EC-0B5F-45C7-BD6C-00EED116FBC3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("309989E2-C4DC-498B-8047-00F44C2E64C5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7E719830-A396-49CD-A2DA-00F7216195A5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("EDB4C915-1C23-41D8-9B77-00F974CAFDA2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9156698C-38BC-4F1F-BF75-01029BC1F178"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5E83B6B2-1869-4E03-9CB6-0105B20D433D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("415F1A5C-34D9-4A76-84B4-0109366FE030"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C3D7EA29-CDB7-470D-8B44-010BB5947529"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("82E8C770-76B4-433A-A5AE-011094E87477"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("089A2DAC-5FDC-4335-B0B3-011307584BE8"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5F4B4896-43D9-4D15-A67F-01266F653658"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("FD56EAF7-B626-4653-81E9-012F737855B0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4102716D-2049-49CD-8DF7-01335FA41654"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8BAE8994-CD2E-4CEA-822C-014553B67CCD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0B324432-6F64-446E-95EE-014816558EA2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6772F5A3-3D54-4537-B8D1-0158FB4B3DC3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("241CF653-4965-4DCC-ACCF-0159B7C9A1C1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A5EA054C-612F-4052-90DA-015D144AF94D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4F043C75-DE27-4299-821F-01610D5377CC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2CAA559E-DBA2-4DE6-BD3A-0167EA3AEED2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("67570DAF-CA1F-4004-9BCE-01695A82B2CA"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("BE9D0A4C-3236-414D-A15A-0169D106A325"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3D8CB283-3947-45B6-9200-016D305C2D85"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("AC0A8B0F-2657-438D-B871-016F7E2DE518"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3051AD03-FEF7-4774-9D58-01733F4E6B28"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2D84E21B-5F28-4450-AB50-0175D40CA65F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0B12A620-43F5-4AA7-AB7B-017A49CB9FAF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2E13A108-7DCB-43F4-B141-017D31A59293"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("08F9D7CD-77FC-4F22-B1C2-017E716D0823"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1C33F0A8-4CFA-43F4-9323-01802BFB9DA6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("830FA361-3E84-4C89-A78C-0189C836D389"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B0388DD1-F7B1-4386-A696-019AB7E518FC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("37FBD2E7-1A69-4747-BF04-01A72669B9F1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("87B785A5-6538-486A-9FF5-01AE9725BB48"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("F0B608B5-627E-43FA-99A2-01C43F27409D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0F5A0AC1-4ADB-494F-9CEB-01CE47394B67"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6C37DF12-69FD-4696-B84B-01E16E3D9D47"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B9654554-C5D2-42DB-84D6-01E2EC128193"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B548EC32-ACB8-4BEF-A03E-01EA7C6AFBF0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B6BCD906-67F9-4800-B04B-01EB3B99E721"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("50D54965-847A-4CC1-9D73-01EEA9FB6B48"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5FB94A1A-5CE4-4C66-9349-01F9CC0C76F2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7BDC456D-9609-4366-B467-0204CB339AC1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2B3F7A16-93DA-4E1D-9290-0207392A5770"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5469D1DF-D142-44E4-AC12-021A3A8D9A03"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1EBEB2FB-479B-4038-A117-021C43F06E11"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("306D2D8C-80E3-4910-973C-02292EAEBE40"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("88F9A3D1-BE0B-4A56-BDB8-0237EA76FC47"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1BDD510D-CC76-4137-BB0D-0245830F9697"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B2ED5962-A79A-4D50-9961-02458D64624A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E553675F-53CD-4595-AC43-0266CCB40B60"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("528D63A0-062B-4996-8B74-0267CB267A14"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("DAA2DE28-C178-417F-A348-02683483D806"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("078925F1-CC76-495E-AB58-02710302B944"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2400292A-FB37-4D68-9831-02803DEF3343"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("060B2201-E322-4558-BC78-028C568387F3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("DF3ACC23-039C-4C23-9B95-028F56A306AD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D27203C3-8421-4664-97B1-02949755F508"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7CB31AF6-39FA-48C6-9D31-0298688CF0DF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("67410CD7-1283-40F3-8203-029DF2D9BA65"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("879FEC44-E87B-43C6-B557-02AAF0596FD8"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("EE4FAECF-34C1-4583-879F-02AE50CF5C85"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0423263D-2CC1-4CF7-9D9B-02C2E4EBC69B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4D672159-E09E-449B-BA15-02C486EC6A94"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("935E0A97-EFD3-4243-A107-02C6F3BFCC39"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("EC1CE88C-A793-4908-9EA9-02CC60A1ACD6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D75EC951-E8DD-49D4-89C9-02DFCFC83D4C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D62D6EF5-D577-475D-83F9-02E86229A304"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4793FF4F-E585-4867-8F44-030BFAA0055F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("76A47FF7-E4AE-4B3E-973B-0319FBC6F70A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("940CC1D7-0A44-42ED-92F2-031AAAE042C9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A3473B34-76DC-415F-97B9-0355BA8707F8"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9291C1A7-1BB1-4911-AAFB-035854C3725A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("724EF08B-C829-41AE-A5E5-03685B3C6823"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("76DF023B-9279-4E47-8842-0387546FDE0D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A3229892-1FD9-40CC-98A7-039585F2C6EA"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("FA298506-AF46-4D72-AA2D-03D9CB411A7B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("22FAA944-BAEB-499F-A691-03E047EE7284"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B168897A-9009-4967-83A5-03ED8ECAA721"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("38225C8A-44B5-460B-8B2E-03EEFC9AC3D6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("732C0F0C-5412-41BF-AD3F-03F102E0812B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9B09151D-2B50-426B-AA02-03FF6F0BD6B5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6B7C2720-60E1-463C-BE20-040884FF6C00"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3A6227BA-2BE9-442D-AF5C-040AE6D20857"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B298639F-EB07-4A02-A83A-0420BD72FA6A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("92709E3E-9830-471A-AE21-042E4807A809"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("AA518172-A159-44D4-89DF-043835FBB6DF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("299D9DB5-B3D4-463A-BD02-043B84B691C1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E118959A-7641-4C2B-A3FB-044F29C871F5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("FA5B7D5B-757A-407E-9571-045E5366566F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("45C6A918-9D10-4AD1-9CC6-04650E92E5F5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("269DAB40-3CCA-4B52-A7AA-047103BDFE90"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6D29A1DC-7F96-42E2-B65F-0475AEFC8B3C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9F7F5BE4-62BF-42F9-B69F-0477301128EF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B258357C-DA62-4A6D-9D5B-04997544CE16"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C1D212AD-9EA5-4CD7-A996-04ABC59515BD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("47B42066-99BF-47A5-A0E3-04B4B373D571"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5DDEBDB1-C427-44FB-9D37-04CD7FD4D0D1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("FA12CEEF-EF13-43CB-9682-04FCEAE3A624"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A6D07364-5BB4-4A0A-989B-052277EE1CC3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8F83D287-C32C-4B28-882E-052F33FACE72"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4229F1F5-A5FC-43EE-A5E1-0537CEA4ED07"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E8E81B05-1BC1-44C9-B41A-053E5D5E3F04"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0F752F5A-6881-4B2E-BD79-05F6AE88AE38"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9D2A026C-8C48-4483-9C0F-0612E91F133B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8B7D4BAD-8342-4F43-8490-06361DD53A3B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("AD30290B-F315-4FB7-AA55-066ACBBCDC3E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("192FAD37-DA48-46F2-A1B1-0676B5050C6C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("91432D40-B209-4C63-8274-06878F15988A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5DE6B698-CDAA-4A73-BA00-06A3B695DC0F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("DAF1CBD0-901B-4FF4-99BA-06B38E37D81C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C2A7F69A-0EDC-4C8A-B85E-06DD98BC7456"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B3BA39D9-380C-4B5E-80AE-071568C0351D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7A801725-E676-4EA5-9121-071FC88705ED"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("FDC58DE4-A4E7-4255-A151-07229FA5DD25"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7CEC2FEE-A1C0-4F28-A696-072535CDD892"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B5888452-6AAE-4B7C-A95B-0726CA058FA2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("AD5D1652-2001-4377-BC63-0737B9C8BBF6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6A84A2F3-B309-4CCF-B2C2-0748D5714D3F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("28D09605-0C72-4606-BD93-074ADFD1431E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("499D2738-A41F-4486-9C22-074AF7051310"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8088F1D0-9364-473F-A023-075DFBCA8F7B"));
				// List<Guid> keeps ids in the order they are added, so AddEntities receives them
				// in the same order as these lines.
				seedDataGenerationParameters.SeedIds.Add(new Guid("3AF1DAA5-E224-4566-8C1C-07C7ABE15B21"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7FACD9C8-587A-4605-A94E-07DE258F98DE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E149FF92-0AD9-4C49-A111-07F488696356"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("08B3D51B-4AFB-45A3-92F9-0800E424D287"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B960D8B5-8A83-467E-8D4F-081BB2C214A7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("954BB2BC-FC1D-47D9-88BD-08494DEDF411"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("53E18BB3-D5EA-4A5A-8452-0883E7370CCB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A39DDADF-CAD8-4190-AA18-088D0CC19F8D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C3F62CBF-5364-4B06-BFC1-088EA4311DFE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("F179FFCD-0C9D-4BF5-95AF-08A2CB6DCE27"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("AF2465BB-544A-4640-AF38-08A542514662"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9807019E-39F6-4F6E-B7C1-08BA344D146C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("567A7B6D-F76A-464F-9A46-08EC33AF3A71"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("14B3F697-19F8-40E9-9312-08FD89B38585"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3B9E29B5-6D19-4F27-B7EE-091EBCE64028"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B093E8DC-E05C-47DF-B3BD-098161C217D9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("BC08EDC4-599A-4621-BA10-0989E5A62D77"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5C98CE5E-22DE-4616-9049-09A9EB23F6EE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B09A1D5C-57F2-4379-BF40-09B09CDF3EB1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("F9E7B66C-12BC-4137-8641-09DCF35E944D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("271C8A5C-5422-4F7D-BFD4-09E151B3B1AB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("026CF6F1-A153-45D6-AF80-0A0115D39C89"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("31A73212-5835-47FE-9A28-0A431B72EFF9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("88D44AD3-DCF6-4B4F-BD09-0A4E05A9F41B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0C565A53-124C-4F1E-A04E-0A71271E5D4C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("35FC054F-E072-41E5-A559-0A8DD96856D3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2407664B-43E2-4924-B4E3-0A9724BD9B0F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B9E1BDC5-F553-4B61-8075-0A998EB009F8"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("CE270320-3452-4826-A092-0ACB4DD0BD9F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("10AF8338-9ABD-483A-8E77-0AD8BE5A7ECE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("45EC1575-A027-4763-A9C0-0AD9458F421E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("DAC307E8-4377-44AA-BD1D-0B089A126CFC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2DBFDD0D-4CA2-4C9B-84B7-0B262CFF1994"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("89706CB4-233B-4C99-A041-0B3EE23E2998"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C4B76FF4-4D67-49D9-B827-0B6C6E465E96"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3D3C5EDB-175D-42EB-B37A-0B749AE9A609"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6AA0C621-0A4F-4907-A739-0B9753A1A2D5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D2E391D1-90A5-45D6-8A4E-0B984667E16D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D62DCB2C-4014-4BAC-96DD-0BE21BCB5D9B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9734D005-829D-44C0-829D-0BE3515CBB1B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0012FA11-2D4A-4190-811B-0C19E81F3E0B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("47B17343-92B0-4249-B070-0C4451B90B24"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("02C4D8CD-E498-41CD-A21E-0C68DA5D8FFD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D1FE732D-946A-4507-96ED-0CA2D49D91F8"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C495C16D-6B80-4298-953E-0CC7EBE6239E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4A63509C-8F93-42BF-B908-0CD5F3A7B19D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("CBE09142-CB94-4801-ADAD-0CDEB9DD3693"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D0524333-C72B-4BD4-859F-0CFC76739FAD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("121D8647-2CBC-4F48-B563-0D24F4A70DE3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1A74D0F5-ACB3-4E43-ABF7-0D75C1A6BBAC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8F10B6DA-E142-4EDC-933B-0D96832CA116"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B71D03F8-5789-4365-AC34-0DA07809325C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("080CB5A6-025F-48AE-8EA8-0DA54C99DED6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("345893FB-20F5-4767-85E8-0E46701DE1B6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E79FF26C-65CA-4FEB-86C2-0E84BCB13692"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("42225F79-C86F-4F95-AF03-0EA6727125D2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7F86146E-F413-4234-A598-0EF7C1382C32"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("33FEEBD7-627E-47EB-921E-0F1F31760136"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A49987FA-FF40-48A6-91CD-0F6557952C54"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("AC92EC54-F6C2-41A5-9AA3-0F90B4417A76"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B3A94AE1-1171-47A3-97AC-100D90A561C3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9556D294-A920-48E1-BFCE-10900389389E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("861F7182-7B38-4C98-9301-10A9645C9DB5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0890DED3-111E-4C92-A411-10B7DBCECB53"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2829ABF9-4721-4976-A0BA-10CC788C5F6E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8FCE63DF-4B3D-43C9-9D98-1129A4DCBAAA"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1586974D-BAB6-4237-BFAA-112A5BC4725D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B1604F41-8BD9-4C9B-9C22-112CE6A900DB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C1D9497B-5CF3-4F7C-88F3-11E9A89769CB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("618A2812-6B02-40DD-BEEA-11E9E97E01CE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E2134040-12D8-4A14-AAAA-124098F71645"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("684B4E77-0633-46D2-88A3-1345E38ED2E1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("426C404D-A5B8-493F-A019-134F4D2FF09D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B3233735-F29E-416A-AFD8-1383D0BAF627"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("45D27724-2C78-41DC-9154-1414867488C8"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4F47839B-6D13-4C55-8D61-142F3D882E3E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9EA28854-58E8-4CA9-938B-143CA11CFF2A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6A52C6D1-EF44-4146-9AF5-14593C74F63B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("989A4F43-8FE1-42B3-87C1-14AEB3558D13"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A60F2D6D-7B0F-4B28-A260-14B8A2FE4720"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C98CC996-AD67-419A-8947-1501E9E16DB3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4DF57B96-47DF-4445-A472-1516CABA1EEF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C2B57CDC-6748-4036-B539-15438A3C56E7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("91986CB3-9556-4DBF-81A6-1550502F1BE7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D1BE886C-9E0C-4BAF-9491-15E2142A3007"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7A3DF9E7-398F-49D0-B0D1-15E8346D7452"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("12E172D1-65FF-4B48-8BA6-16610D0D1C8F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("994427AE-614E-4D8C-81CB-1678AE09317F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7B3F78CD-6336-48D5-886B-16D9916E7E76"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B8FA17F7-5DF2-4136-B2DF-179BBE6FB773"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("17FA449D-4ED4-4D81-BE96-17D7DD62C74F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("219BF5DD-48DB-4FA2-889D-18022B768980"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("103CF5C8-8C71-4CE4-B6CB-18506C0ECE1E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("666CB6FC-7244-4E21-92B7-1916EA59BBE0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C4D045D5-8EB0-4BB4-9C96-19903B634AE7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("03FC4A4B-2788-4AAF-A3EF-19CA2190B4EC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2416C1C4-6C9B-4C6A-8F04-19EFD8F7FB60"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("70CB29EB-D2A3-44F9-A3AE-1B20D35D8A71"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("EB76F0B4-2F3B-465C-BC5F-1BE62C6A8635"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("BE9C923B-0718-42B0-B83A-1C641D89775C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("70CE9586-0A48-4E13-A1FD-1CD2FB6722F2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D4815F42-4C0D-48D4-A5E2-1D629140EB49"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4BB0A7EC-05F5-4DF8-8643-1D768B5104BB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("22BB8730-6C24-4B85-BB3F-1DAAFBA2FFE0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A20B740A-AF9D-4954-8B1D-1DC42C6B48C4"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8D2B371D-61D8-4E50-837C-1DCFCCCAFFE2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("38CED17B-15C9-498C-A849-1E979149B6ED"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("57733096-BB25-4194-98D3-1F3220650376"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6D6B70FB-CC15-4444-BE54-1F3F2597289D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8D9D2962-345F-49F7-A441-1F70FA277EA0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9E0B1105-852A-4130-AB16-1F9E3E1C44CA"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1CFCEEC3-6567-49E8-B034-1FA7BA9AB7D8"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("38E2C99D-3611-41BC-AE7E-1FCCD7B0DDFB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("44DB2A79-968E-4C7C-832E-201637F7E763"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5F0C4263-710C-490A-B607-203E0F634C31"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C840C1C7-788C-4D6E-923C-2114184EFD70"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("ABDD631C-2E8D-43F7-B591-212462909406"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("ED3C4077-DB22-4BA6-AC2E-21D1FC97A448"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0ACA9534-7129-4CC9-BD93-220224EAE323"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6B5AC894-069F-4747-98EF-221CA3BBCA5E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1669F654-903A-4738-B35A-228E07D774F9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("875E30BA-EF0F-4C41-B0C9-2291AC3C1153"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("60418695-17DA-498B-BB47-2305C57EEF06"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3E95DD9A-391C-42E3-B5AA-232C7595CE7F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1F491FC1-2C64-43A1-BF4B-2339B1FC378B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("856F69F6-A3AF-4EF7-9319-23796401C11D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("681B5DB4-AE5B-4435-B35A-24C58E034DEB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("99217C8B-975F-408E-8E99-24F54D0E3DAD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E09DB12C-5153-4499-897E-2594D13A453D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("58407269-5866-45D3-A4B0-25EA8E377FFA"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9CB10F7A-B7E5-4339-8649-26363A8D15E0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4393EC70-FCD6-4309-A6DA-26D8159860C0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7FEB2A9C-D8F3-447F-A7AA-26FA4BB63E6C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D7BE803B-EAA8-493B-A999-28B58A2F45AE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9BD3AEE9-172F-4B59-A052-29132010B3E7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("EAE1738B-4F4F-4B80-AE71-2ABB55B8ECE5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("CE88D3B6-9A98-4009-9459-2CC7C0E0B491"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E8D98E67-F207-4F6F-850A-2F53CC2F766A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("CC452ADB-C571-4BBF-842F-2F5C66FA3592"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5C49EAB1-0EBB-4BAA-92E4-2F7802A5A8AF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2FEBAB9D-B975-4683-AEE1-3084E79B82D7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("08B1FD3C-F581-42B6-BE3B-311E8FE4C4A9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E43963D7-7AC3-4E14-B480-31F585356362"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("425638CE-AD7D-4213-B2CC-33F42D3395BC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("16B918E0-1C3F-4CB0-920E-340504E4C590"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("78317B5C-A6F6-498A-A3CB-3427ABC34C75"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("002AB731-480B-477D-A3B2-34329001C8FF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6A5ABDB1-AF38-49F2-B79D-345B5E90A285"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B1215270-7917-48CA-A1C1-34F40D1EE944"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("DA81EFDA-182C-4C9A-8C49-370F7F3E0746"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5AAFDD9B-EBCB-4CDC-8D85-38503B12E0BC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("17B89D29-B124-4AE4-95BB-473E5E8D3691"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("BA468622-EF16-44E8-BA4D-4AD145BF312F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9BDDBD2E-F007-464F-9366-4B580E16EAC0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3AEEA5F1-245E-4A0F-8630-4BB4E282C404"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6F4B3B07-6FDE-4857-BFE6-59B0EA55D1DD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("80893C0D-0DB6-488A-8EFB-5B97AF963AB4"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B8D76243-0756-4D4F-A90D-662DA471097B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2D192BAE-53DB-435A-B713-67569A41BFBB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D6C6E566-7C8E-4865-A7D5-6BE3FE4C8DDD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4F22F790-7E02-4597-A218-6F34BAA24026"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("81D7D1C8-6340-49B0-AD3C-72422674F91F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D7DA504F-6035-4946-BDAB-7247B3F80019"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("53E63C05-5A09-420C-A425-7476222A6B8E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4C2A451A-995B-4EBD-97EE-7B0DDFDFCA92"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("F29E523C-7F6C-4DD1-943D-7C1F4E37FDEB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0C73842F-7F21-497D-A965-7CF922658595"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D3ACE6C6-9277-4CA8-8698-7DBE333972A9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9621E1FB-3688-44FD-8984-81234CC4A0E1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("3794098F-883E-4B63-9BF8-84D3A04AB79E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("384E61B9-CF2C-4E50-A40F-85C181878B1B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4AD5FD69-31D4-46F5-A9D6-8C33EFCBFE07"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C1B95CE7-34CA-4D2F-9B79-908D45AF60DA"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("285CF53B-8EA5-48D0-B5CA-98031E4C38B3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9A1269D9-5E61-4E40-8A4E-A65F854E4667"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7D4908F8-642A-45A0-ACF9-A8D6136BEBF2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4E9ADB0D-7B44-4CC0-BBEE-ABB835615FE9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("97CF2B5C-6EE0-4ACF-81D7-ABEFE35FF7D5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A7EFBD8B-5444-4D00-9E69-B1DDD3E42794"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("84FE858D-C22A-49F8-A68B-B6318E938A04"));
				// The ids starting 57CCA3A2, 8BAFA96B, 356499B9 and 9436334B in this stretch also
				// appear in the else branch. Those four entities are therefore seeded on the
				// central side whichever way the flag is set.
				seedDataGenerationParameters.SeedIds.Add(new Guid("57CCA3A2-F10E-454C-9F7B-D180710B386B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("57B005EF-E325-4D65-ADAE-D353D598C23C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8BAFA96B-C994-40BA-9AA1-E42AC44571A9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A2A1EEB8-ACBD-4DE8-8310-E58466D5612A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C0C1ED88-C264-4675-9776-F2C29461CB2C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("356499B9-1FDB-4C9E-AD64-F5AB81D3E0AF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9436334B-721F-4D4E-BCA5-F65FFC9747A2"));
			}
			else
			{
				// False branch with 36 ids. None of them matches any of the 36 ids
				// PrepareLocalData adds in the same mode, because their final groups fall in
				// ranges that do not meet. Central and local therefore start with disjoint entity
				// sets here.
				seedDataGenerationParameters.SeedIds.Add(new Guid("57CCA3A2-F10E-454C-9F7B-D180710B386B"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8BAFA96B-C994-40BA-9AA1-E42AC44571A9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("49B504F1-4F8E-4312-9ACD-F37E35128742"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("1A1A932A-B3D1-4577-8B9D-F58844DC4691"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("356499B9-1FDB-4C9E-AD64-F5AB81D3E0AF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9436334B-721F-4D4E-BCA5-F65FFC9747A2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B3518C26-2750-4245-82C8-F9E2530B77C6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0BA0FC23-BCDD-49D3-94C0-F9EEA2341FA1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B6EA6332-DCEF-4C53-A885-FCC1BE85D70D"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8AECADC0-E7F9-4BA1-8AD0-FD9B4893D2E2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D193048A-AC9A-42FF-A2A0-FDACEF8818F1"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("12B1F045-C1F7-4785-9C71-FDC77F57B8FC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A62D05E2-EA0B-4907-913D-FDDDC88CAE49"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4FEA6DEA-5C7F-4F6B-9587-FE0B7269C21F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7007AF2C-DA0B-4C59-BB37-FE4374A858FE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2350587E-0132-41F3-82F1-FE4781A69B2F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E7B952DF-771E-4BDC-8C1B-FE5A11062A3E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8DEA839B-6D49-4F9C-AD3C-FE638C478008"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6EBCFF8E-316B-43E0-8ADB-FE6DE3863632"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8E1BDA25-E74A-4DF0-9D41-FE7F074EE2CC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("EDEB3C2B-0025-4459-868A-FED4525AACC9"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8201732B-E3A0-434A-AE6D-FF0BFD1EEA09"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8441D6BC-F32E-42DC-936A-FF17558A11A3"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B40B1D92-80CE-4477-9148-FF1CEA6A2A11"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2648989C-45F9-4377-9070-FF24E4586604"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E24B252E-055D-4F5E-8984-FF318FF1819E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C9DBA992-F48F-4E76-968E-FF5DC5BE58FE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("34B8D83F-B298-4CA7-A56E-FF6BD720244C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0458ABE3-A3B7-4B47-A799-FF9A080E874E"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("03CDC21B-B7CE-4F08-B9EC-FFA1B26085F2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("52996236-8229-4F23-81C8-FFC266F6E31A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D8D24C17-D243-438F-89DB-FFDE25C12206"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0F62B1BA-D09E-4EFA-8B4B-FFDF9C6861F6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D72B77E1-6992-4468-A1E6-FFE191DA5A64"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5133A2C9-067C-4779-B3BA-FFF017F77507"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("20E8B194-7779-485C-8581-FFF41FED0156"));
			}



			// EntitiesCount is taken from the list rather than written as a constant, so adding or
			// removing an id line keeps the two in step. For example, true mode gives 351 and
			// false mode gives 36. List<Guid> does not drop repeats, so a literal written twice
			// would raise the count by one and be passed twice.
			seedDataGenerationParameters.EntitiesCount = seedDataGenerationParameters.SeedIds.Count;
			// The helper gets the parameter object only in this call, so every setting and id must
			// be in place before it.
			seedDataGenerationHelper.AddEntities(seedDataGenerationParameters);
		}


		/// <summary>
		/// Builds the local side's seed parameters the same way PrepareCentralData does, with the
		/// same four flags and a new helper. The difference is that it adds ids only when
		/// _initFirstSynchro is false.
		/// </summary>
		protected override void PrepareLocalData(Lanlavik.Data.BusinessResult businessResult)
		{
			SeedDataGenerationHelper seedDataGenerationHelper = new SeedDataGenerationHelper();
			SeedDataGenerationParameters seedDataGenerationParameters = new SeedDataGenerationParameters();
			seedDataGenerationParameters.UnitTestBase = this;
			seedDataGenerationParameters.IsDefaultFilterSettingsInitializing = true;
			seedDataGenerationParameters.AreEntitiesLoading = true;
			seedDataGenerationParameters.IsThinkTimeApplying = false;
			// In true mode this list stays empty, so EntitiesCount becomes 0 and AddEntities is
			// still called, with no ids.
			seedDataGenerationParameters.SeedIds = new List<Guid>();

			// The condition is the reverse of the one in PrepareCentralData: local data is seeded
			// only in the mode where central uses its smaller list.
			if (!_initFirstSynchro)
			{
				// 36 ids. About two thirds of them also appear in PrepareCentralData's true-mode
				// list, but none appear in its false-mode list, which is the one paired with this
				// list.
				seedDataGenerationParameters.SeedIds.Add(new Guid("475E1ED7-98A5-402B-8C2B-0008357CEE1F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("65E1EABF-B449-4CE3-9C59-001C648DD717"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("BD8799AF-B94A-4470-A54C-001F008E9825"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("951F87EB-DA88-4D83-8E0C-004A7B3563DB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("4B9C5FB7-B5B4-4B6C-9D2C-004F891319E5"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B6153D2E-D8DC-468B-9BC8-006399E4AB9F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8B4707EC-E832-435A-8500-00766BC4650C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C1F04636-79AC-4252-8892-007CA2E6061F"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("20F9BB78-BC07-4E5E-B3F8-00848E91A7D7"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("82EDF8F2-69CF-47C7-A3A6-00940E99B1AD"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B6AA2C3E-8AF6-416F-828D-00B0CBCB3D29"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7BC90BF3-ABBA-4A28-94E2-00CE47A0E5BE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("EDB4C915-1C23-41D8-9B77-00F974CAFDA2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("2CAA559E-DBA2-4DE6-BD3A-0167EA3AEED2"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("AC0A8B0F-2657-438D-B871-016F7E2DE518"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0F5A0AC1-4ADB-494F-9CEB-01CE47394B67"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("6C37DF12-69FD-4696-B84B-01E16E3D9D47"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("B9654554-C5D2-42DB-84D6-01E2EC128193"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("5469D1DF-D142-44E4-AC12-021A3A8D9A03"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("9F7F5BE4-62BF-42F9-B69F-0477301128EF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("0F752F5A-6881-4B2E-BD79-05F6AE88AE38"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("DAF1CBD0-901B-4FF4-99BA-06B38E37D81C"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("14B3F697-19F8-40E9-9312-08FD89B38585"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("BC08EDC4-599A-4621-BA10-0989E5A62D77"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("A4FBF917-3A52-4B67-9728-145873A173CC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E2340746-4924-4E5C-A614-16FE08FCD2FB"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("7853CBD0-AE3B-4414-A46B-18E157D2151A"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("711E7F5E-C65D-4C71-8123-1EC1CCBF53B6"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8D9D2962-345F-49F7-A441-1F70FA277EA0"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("CC452ADB-C571-4BBF-842F-2F5C66FA3592"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("448F7060-CD1B-491D-A1B8-329E8C8146DC"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("8830BB2F-8DC0-4AFC-8CEF-3547D88BAADF"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("76EA06CF-5E2D-4BEA-A7E2-45C94E580FEE"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("C051545B-F66E-44AE-926B-4B26D1D5C615"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("E2DEC6F7-548C-48EA-8B7D-A9D25ADB0B04"));
				seedDataGenerationParameters.SeedIds.Add(new Guid("D909F7C3-52A2-4996-A4BA-B9A0C8F207D4"));
			}

			// Worked values: with the flag true this is 0, with it false 36. The value comes from
			// the list's own length, as on the central side.
			seedDataGenerationParameters.EntitiesCount = seedDataGenerationParameters.SeedIds.Count;
			// Called in both modes, including the empty one, so the local side always goes through
			// the helper once per preparation.
			seedDataGenerationHelper.AddEntities(seedDataGenerationParameters);
		}

		/// <summary>
		/// MSTest does not guarantee an order among a class's test methods, so this test cannot
		/// assume PrepareSyncSeedData ran earlier in the same session.
		/// </summary>
		[TestMethod]
		public void LaunchSyncSeedTest()
		{
			// A new result object for this run only. It is handed to LaunchSynchro, and nothing in
			// this method reads it back.
			Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
			// The single id passed on here is not among the ids that either prepare override adds
			// in any mode. It is the only id this test gives to LaunchSynchro.
			List<Guid> seedIds = new List<Guid> { new Guid("36F5F3A7-1108-46C7-8E33-EE6E7BEE04EF") };
			// All further work, including whatever state comes from the prepare overrides, happens
			// inside the inherited LaunchSynchro.
			LaunchSynchro(seedIds, businessResult);
		}

		/// <summary>
		/// Separate entry point that only calls the inherited PrepareData. It lets the seed data be
		/// built in a run of its own, without calling LaunchSynchro.
		/// </summary>
		[TestMethod]
		public void PrepareSyncSeedData()
		{
			// Like LaunchSyncSeedTest, it starts from a new BusinessResult each run, so no result
			// state is shared between the two tests.
			Lanlavik.Data.BusinessResult businessResult = new Lanlavik.Data.BusinessResult();
			// Because a new fixture instance is created for this test, _initFirstSynchro is true
			// here. If the overrides run during this call, central receives the 351-id list and
			// local receives none.
			PrepareData(businessResult);
		}

	}
}
