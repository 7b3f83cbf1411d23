using Android.App;
using Xunit;

namespace BTLoader.Tests
{
    public class LoginTests
    {
        [Fact]
        public void LoginOpensTheOrganisationsAndRememberMeFillsTheNextStart()
        {
            App.Start();
            App.WaitForStatus("btloader-01 connected");
            Driver.Type(Resource.Id.edtUsername, "anna");
            Driver.Type(Resource.Id.edtPassword, "gate42");
            Driver.Tap(Resource.Id.chkRemeberMe);
            Driver.Tap(Resource.Id.buttonLogin);

            Assert.IsType<OrganisationListAct>(App.Current);
            // UserId 2 is the id the portal's data gives user anna.
            Assert.Equal(2, Globals.bTLoaderData.UserId);
            Assert.Contains("complexListView: list\n  0. Aloe Park - 102\nmenu", Driver.Screen());

            // Start runs again without clearing the data folder, so the checked remember-me box
            // has kept the name and password.
            App.Start();
            Assert.Equal("anna", App.Text(Resource.Id.edtUsername));
            Assert.Equal("gate42", App.Text(Resource.Id.edtPassword));

            // The password contains characters that have meaning in a URL. Login succeeds only if
            // the app escapes them and the portal's UnescapeDataString restores them before
            // splitting on "|".
            App.Login("ben", "gate#7 & 50%");
            Assert.Equal(3, Globals.bTLoaderData.UserId);
        }

        [Fact]
        public void LoginErrorsShowTheirPopupAndCloseEndsTheApp()
        {
            App.Start(paired: "");
            App.WaitForStatus("BT Loader not found.");
            // With no loader connected, login is refused before any call reaches the portal.
            Driver.Tap(Resource.Id.buttonLogin);
            Assert.IsType<PopError>(App.Current);
            Assert.Equal("BT Loader not connected.", App.Text(Resource.Id.errMessage));

            App.Login(password: "wrong");
            Assert.IsType<PopError>(App.Current);
            Assert.Equal("Login Failed.", App.Text(Resource.Id.errMessage));

            Driver.Back();
            // A stopped portal turns the login call into a failure, which shows a different
            // message from a rejected password.
            App.StopPortal();
            Driver.Tap(Resource.Id.buttonLogin);
            Assert.Equal("Error on Login Service.", App.Text(Resource.Id.errMessage));

            Driver.Back();
            Driver.Menu(Resource.Id.action_close);
            Assert.Null(App.Current);
            Assert.True(Driver.Killed);
        }
    }
}
