/*
 * Walks from the organisation list through units and persons down to a person's remotes. It checks
 * the search filter, what each pick stores in Globals, the error popup when the portal is down,
 * and the About menu entry.
 */
using Android.App;
using Xunit;

namespace BTLoader.Tests
{
    public class BrowseTests
    {
        [Fact]
        public void SearchKeepsNamesStartingWithItAndAPickLoadsThatOrgsUnits()
        {
            App.Login();
            // "AC" still keeps "Acacia Estate", so the match ignores case.
            Driver.Type(Resource.Id.searchText, "AC");
            Assert.Contains("  0. Acacia Estate - 101\nmenu", Driver.Screen());

            Driver.Pick(Resource.Id.complexListView, 0);

            Assert.IsType<UnitListAct>(App.Current);
            Assert.Equal(101, Globals.selectedBtOrg.OrgId);
            Assert.Contains("  0. Unit 1 - 1001\n  1. Unit 2 - 1002\n", Driver.Screen());

            Driver.Back();
            // With the portal stopped, the same pick that worked before now fails the unit list
            // call and shows the error popup.
            App.StopPortal();
            Driver.Pick(Resource.Id.complexListView, 0);
            Assert.Equal("Error on Unit List Service.", App.Text(Resource.Id.errMessage));
        }

        [Fact]
        public void UnitThenPersonOpenThePersonsRemotes()
        {
            App.Login();
            Driver.Pick(Resource.Id.complexListView, 0);
            Driver.Pick(Resource.Id.unitlistView, 1);
            Assert.Contains("  0. Peter Jones - 5003\n", Driver.Screen());

            Driver.Pick(Resource.Id.personslistView, 0);

            Assert.IsType<RemoteAEDAct>(App.Current);
            Assert.Equal(5003, Globals.selectedBtPerson.PersonId);
            Assert.Contains("  0. ADD NEW REMOTE\n  1. 1 - 2271560\n", Driver.Screen());

            Driver.Back();
            Driver.Menu(Resource.Id.action_about);
            Assert.IsType<PopAbout>(App.Current);
        }
    }
}
