/*
 * xUnit checks on the shared AuthSession and on FileUtils.SanitizeFilename. The session test runs
 * one sequence on AuthSession.Current: log in, refresh tokens, reload through a new private
 * instance, set accounts, switch workspace and clear. Along the way it checks the session file
 * under local application data. The filename test pins three sanitizing cases with concrete
 * inputs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelnoRo.Rhino.Services;
using VelnoRo.Rhino.Utils;
using Xunit;

namespace VelnoRo.Rhino.Tests
{
    public class AuthSessionAndFileUtilsTests
    {
        [Fact]
        public void SessionIsSavedRestoredSwitchedAndCleared()
        {
            var file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "VelnoRo", "session.json");
            var session = AuthSession.Current;
            session.SetLogin("access", "refresh", null, "u1", "ana@example.com", "Ana", "org2", "Org Two", "org-two");
            Assert.True(File.Exists(file));
            // Passing null as the refresh token keeps the earlier one, as the restored "refresh"
            // below shows.
            session.UpdateTokens("access2", null, null);

            // A new instance built through the private constructor has only the saved file to read
            // from, so this checks what was saved.
            var restored = (AuthSession)Activator.CreateInstance(typeof(AuthSession), nonPublic: true);
            Assert.Equal(("access2", "refresh", "Ana"), (restored.AccessToken, restored.RefreshToken, restored.DisplayName));

            var accounts = new List<AuthSession.Account> { new() { Id = "org1", Name = "Org One" }, new() { Id = "org2", Name = "Org Two" } };
            session.SetAccounts(accounts);
            // Setting accounts keeps org2, the organisation chosen at login, as the active one.
            Assert.Equal("org2", session.ActiveOrgId);
            Assert.False(session.SelectWorkspace("org9"));
            // Selecting an unknown workspace or the one already active returns false.
            Assert.False(session.SelectWorkspace("org2"));
            Assert.True(session.SelectWorkspace("org1"));
            Assert.Equal(("org1", "Org One"), (session.ActiveOrgId, session.ActiveOrgName));

            session.Clear();
            Assert.False(File.Exists(file));
            Assert.False(session.IsLoggedIn);
            session.SetAccounts(accounts);
            // After Clear there is no chosen organisation, so the first account becomes the active
            // one.
            Assert.Equal("org1", session.ActiveOrgId);
            session.Clear();
        }

        [Fact]
        public void SanitizeFilenameReplacesInvalidCharactersAndSpacesCapsLengthAndNamesBlankUntitled()
        {
            // "/" becomes "_" and the space becomes "-".
            Assert.Equal("a_b-c", FileUtils.SanitizeFilename("a/b c"));
            Assert.Equal(new string('x', 100), FileUtils.SanitizeFilename(new string('x', 150)));
            Assert.Equal("Untitled", FileUtils.SanitizeFilename("  "));
        }
    }
}
