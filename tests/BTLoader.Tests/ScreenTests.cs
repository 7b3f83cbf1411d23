/*
 * Opens each activity directly from Globals filled in by hand, without logging in. For each one it
 * checks that every view id its code looks up is found. It then checks that a pick in UnitListAct
 * stores the picked unit in Globals. Parallel runs are switched off for the whole assembly because
 * Globals is shared.
 */
using Android.App;
using Android.Views;
using Xunit;

// Globals is static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BTLoader.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void EveryActivityOpensWithTheViewsItsCodeLooksUp()
        {
            BTLoaderUnit unit = new BTLoaderUnit { UnitId = 3, UnitDesc = "Unit 3" };
            unit.Persons.Add(new BTLoaderUnitPerson { PersonId = 7, FirstName = "Ann", LastName = "Lee" });
            BTLoaderOrganisation org = new BTLoaderOrganisation { OrgId = 1, OrgName = "Acacia" };
            org.Units.Add(unit);
            // One org, one unit and one person are enough for the screens that show a selected
            // org, unit or person to open.
            Globals.bTLoaderData = new BTLoaderData();
            Globals.bTLoaderData.Orgs.Add(org);
            Globals.selectedBtOrg = org;
            Globals.selectedBtUnit = unit;
            Globals.selectedBtPerson = unit.Persons[0];
            Globals.orgRemotes = new List<BTLoaderOrgRemote>();
            Dictionary<Type, int[]> screens = new Dictionary<Type, int[]>
            {
                [typeof(MainActivity)] = new[] { Resource.Id.edtUsername, Resource.Id.edtPassword, Resource.Id.buttonLogin, Resource.Id.btStatusPic, Resource.Id.resText, Resource.Id.btDeviceList, Resource.Id.chkRemeberMe },
                [typeof(OrganisationListAct)] = new[] { Resource.Id.searchText, Resource.Id.complexListView },
                [typeof(UnitListAct)] = new[] { Resource.Id.unitlistView, Resource.Id.btnOrgRemotes },
                [typeof(PersonListAct)] = new[] { Resource.Id.personslistView },
                [typeof(RemoteAEDAct)] = new[] { Resource.Id.btnAddOrg, Resource.Id.btnSaveRemote, Resource.Id.edtRemoteSerial, Resource.Id.edtRemoteNo, Resource.Id.remoteListView, Resource.Id.btStatusPic2, Resource.Id.resultTxt2 },
                [typeof(RemoteStoreAEDAct)] = new[] { Resource.Id.selectOrgBtn, Resource.Id.remoteAddBtn, Resource.Id.edtRemoteSerial, Resource.Id.edtRemoteNo, Resource.Id.remoteListView, Resource.Id.btStatusPic2, Resource.Id.resText2 },
                [typeof(PopAbout)] = new int[0],
                [typeof(PopError)] = new[] { Resource.Id.errMessage },
            };
            // Each activity is started afresh by Driver.Start, not reached by navigation, so a
            // missing view id fails its own screen only.
            foreach (KeyValuePair<Type, int[]> screen in screens)
            {
                Driver.Start(screen.Key);
                Assert.IsType(screen.Key, Driver.Run(() => Driver.Current));
                foreach (int id in screen.Value)
                    Assert.NotNull(Driver.Run(() => Driver.Current.FindViewById<View>(id)));
            }

            // The unit is cleared first, so the Assert.Same below proves that the pick set it
            // again.
            Globals.selectedBtUnit = null;
            Driver.Start(typeof(UnitListAct));
            // Position 0 is the only unit, the one built above.
            Driver.Pick(Resource.Id.unitlistView, 0);
            Assert.IsType<PersonListAct>(Driver.Run(() => Driver.Current));
            Assert.Same(unit, Globals.selectedBtUnit);
        }
    }
}
